using System;
using Xamarin.Forms;
using Plugin.Messaging;
using System.Threading.Tasks;
using DrameTo.Resource;
using SkiaSharp;
using XamarinLibraryTkls.Devices;
using Rg.Plugins.Popup.Extensions;
using XamarinLibraryTkls;
using Newtonsoft.Json;
using DrameTo.Classes;
using XamarinLibraryTkls.DevicesParam;
using XamarinLibrary.Logs;

namespace DrameTo
{
    /// <summary>
    /// Base for the app's pages. It tracks up to three kinds of pushed child (page, edit page,
    /// carousel) so that a child is disposed when this page reappears, and so callers can refuse to
    /// open a second child while one is still set.
    /// </summary>
    public class BaseContentPage : ContentPage, IDisposable, DrameTo.Classes.IBaseBlePage
    {
        protected bool _disposable = false;
        //Признаки, что с девайсом есть активное соединение, т.е. нет каких то срабатываний и они открыли с этим девайсом страницу
        protected Boolean _isConnect = true;

        protected BaseContentPage _childPage = null;
        /// <summary>
        /// Subclasses check this for null before pushing an editor, which stops repeated taps from
        /// stacking editors on the navigation stack.
        /// </summary>
        protected BaseEditPage _childEditPage = null;
        protected BaseCarouselPage _childCarouselPage = null;
        //Устройство с которым в данный момент успили соединиться и открыли окно настроек
        protected BaseDeviceBle _deviceBle;

        public BaseDeviceBle DeviceBlePage
        {
            get
            {
                return _deviceBle;
            }
        }

        protected IndividualSensorSettings _individualSensorSettings;

        /// <summary>
        /// Stores the device and its settings for subclasses. Nothing here checks them for null.
        /// </summary>
        internal virtual void Init(BaseDeviceBle deviceBle, IndividualSensorSettings individualSensorSettings)
        {
            _deviceBle = deviceBle;
            _individualSensorSettings = individualSensorSettings;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //Зачищаем дочернее окно - выполняем проверку на открытые страницы, а то можно напихать много окон в навигацию
            ClearChildPage();
        }


        /// <summary>
        /// All three children are released independently. Each is disposed, then logged, then set
        /// to null, so a later tap can open a new child.
        /// </summary>
        protected virtual void ClearChildPage()
        {
            if (_childPage != null)
            {
                _childPage.Dispose();
                XamarinLibrary.Logs.LogUtility.NavigationLogging(_childPage.GetType().Name, this, XamarinLibrary.Logs.ChangeUiActionType.ClearChildPage);
                //Обнуляем здесь, потому что страница же ответ дернет
                _childPage = null;
            }
            if (_childEditPage != null)
            {
                _childEditPage.Dispose();
                XamarinLibrary.Logs.LogUtility.NavigationLogging(_childEditPage.GetType().Name, this, XamarinLibrary.Logs.ChangeUiActionType.ClearChildPage);
                //Обнуляем здесь, потому что страница же ответ дернет
                _childEditPage = null;
            }

            if (_childCarouselPage != null)
            {
                _childCarouselPage.Dispose();
                XamarinLibrary.Logs.LogUtility.NavigationLogging(_childCarouselPage.GetType().Name, this, XamarinLibrary.Logs.ChangeUiActionType.ClearChildPage);
                //Обнуляем здесь, потому что страница же ответ дернет
                _childCarouselPage = null;
            }
        }

        /// <summary>
        /// Если была наследуемая функция этого класса вообще может быть не вызыванной!!! Пример: IBaseBlePage
        /// </summary>
        public virtual void Dispose()
        {
            // The flag makes Dispose idempotent. Overrides must call the base method, or the
            // children are never cleared.
            if (!_disposable)
            {
                _disposable = true;
                ClearChildPage();
            }
        }

        /// <summary>
        /// Fire-and-forget push. Logging runs on the UI context captured at the call, so it must be
        /// called from the UI thread. A failed push is logged, but the child field the caller
        /// already set remains until OnAppearing.
        /// </summary>
        protected void NavigationPushAsync(Xamarin.Forms.Page contentPage)
        {
            Navigation.PushAsync(contentPage).ContinueWith(resPush => {
            AggregateException resPushException = resPush?.Exception;
            if (resPushException != null)
            {
                XamarinLibrary.Logs.LogUtility.NavigationLogging(contentPage.GetType().Name, this, XamarinLibrary.Logs.ChangeUiActionType.NavigationPush, resPushException.Message);
            }
            else
            {
                IBaseBlePage baseBlePage = contentPage as DrameTo.Classes.IBaseBlePage;
                // Pages without a device, such as the calibration settings, are logged without a
                // sensor name.
                XamarinLibrary.Logs.LogUtility.NavigationLogging(contentPage.GetType().Name, this, XamarinLibrary.Logs.ChangeUiActionType.NavigationPush, baseBlePage?.DeviceBlePage?.NameLLS, LogCommentType.ResultOperations);
            }

            }, TaskScheduler.FromCurrentSynchronizationContext());
        }


    }
}
