using System;
using Xamarin.Forms;

namespace XamarinLibraryTkls
{
    /// <summary>
    /// Base of the editor pages opened for a tapped settings row. An editor applies its value only
    /// from the save item, and closes only when the value was accepted. While the sensor is
    /// disconnected the page is greyed out and nothing can be applied.
    /// </summary>
    public class BaseEditPage : ContentPage, IDisposable
    {
        protected bool _disposable = false;
        protected bool _isConnect = true;

        public BaseEditPage()
        {
            BackgroundImageSource = "BackgroundImage.png";
        }

        /// <summary>
        /// Adds the toolbar item that applies the edited value; editors without a value to apply
        /// (a list of rows) don't call it.
        /// </summary>
        protected void AddSaveItem()
        {
            ToolbarItems.Add(new ToolbarItem("Save", null, Save));
        }

        /// <summary>
        /// Hands the value to the page's callback; true when it was accepted.
        /// </summary>
        protected virtual bool Apply()
        {
            return true;
        }

        protected void Save()
        {
            if (!_disposable && _isConnect && Apply())
            {
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Called by the page that opened this editor when the sensor connects or disconnects.
        /// </summary>
        public virtual void UpdateConnect(bool isConnect)
        {
            _isConnect = isConnect;
            if (Content != null)
            {
                Content.IsEnabled = isConnect;
                Content.Opacity = isConnect ? 1 : 0.5;
            }
            foreach (var item in ToolbarItems)
            {
                item.IsEnabled = isConnect;
            }
        }

        /// <summary>
        /// Called by the opening page once the editor is closed; a disposed editor applies nothing.
        /// </summary>
        public virtual void Dispose()
        {
            _disposable = true;
        }
    }
}
