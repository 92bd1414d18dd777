using System;
using System.Threading.Tasks;
using DrameTo.Resource;
using Xamarin.Forms;
using XamarinLibraryTkls.Devices;
using Rg.Plugins.Popup.Extensions;
using XamarinLibraryTkls;
using DrameTo.Classes;
using XamarinLibraryTkls.DevicesParam;
using XamarinLibrary.Logs;

namespace DrameTo
{
    /// <summary>
    /// Carousel counterpart of BaseContentPage. It tracks only a single child page, not edit or
    /// carousel children.
    /// </summary>
    public class BaseCarouselPage : CarouselPage, IDisposable, DrameTo.Classes.IBaseBlePage
    {
        protected bool _disposable = false;
        /// <summary>
        /// Starts true, and nothing in this class changes it.
        /// </summary>
        protected Boolean _isConnect = true;

        //Устройство с которым в данный момент успили соединиться и открыли окно настроек
        protected BaseDeviceBle _deviceBle;

        public BaseDeviceBle DeviceBlePage
        {
            get
            {
                return _deviceBle;
            }
        }

        protected BaseContentPage _childPage = null;

        protected IndividualSensorSettings _individualSensorSettings;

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
        /// Disposes the remembered child page and forgets it. It runs on every appearance, so
        /// returning from a child always releases that child.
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
        }

        /// <summary>
        /// Если была наследуемая функция этого класса вообще может быть не вызыванной!!! Пример: IBaseBlePage
        /// </summary>
        public virtual void Dispose()
        {
            // The flag makes Dispose idempotent. Overrides must call the base method, or the child
            // page is never cleared.
            if (!_disposable)
            {
                _disposable = true;
                ClearChildPage();
            }
        }

        /// <summary>
        /// Fire-and-forget push. The continuation runs on the UI synchronization context, so it
        /// must be called from the UI thread. Failures are only logged and never rethrown.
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
                // Pages without a device are logged without a sensor name.
                XamarinLibrary.Logs.LogUtility.NavigationLogging(contentPage.GetType().Name, this, XamarinLibrary.Logs.ChangeUiActionType.NavigationPush, baseBlePage?.DeviceBlePage?.NameLLS, LogCommentType.ResultOperations);
            }

            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
