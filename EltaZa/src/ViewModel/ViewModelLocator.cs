/*
 * Sets up MVVM Light's SimpleIoc container as the service locator, registers nine view model types
 * with it, and resolves each one through its getter. Registering a type without an instance is
 * lazy, so a view model's constructor, and any Messenger registration inside it, runs only when
 * that type is first resolved. SimpleIoc returns one shared instance per type, so every binding
 * through a getter reaches the same object.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using EltaZa.ViewModel.SignInView;

namespace EltaZa.ViewModel
{
    /// <summary>
    /// This class contains references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            // Makes ServiceLocator.Current return SimpleIoc.Default, which every getter below
            // relies on.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // Registration alone creates nothing, so RealTimeViewModel receives "RealTimeViewInit"
            // only after something has resolved it.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<UserInfoModel>();
            SimpleIoc.Default.Register<CaseListModel>();
            SimpleIoc.Default.Register<SignInViewModel>();
            SimpleIoc.Default.Register<BindingControlViewModel>();
            SimpleIoc.Default.Register<LongRangeControlViewModel>();
            SimpleIoc.Default.Register<OpenRecordModel>();
            SimpleIoc.Default.Register<DetailsModel>();
            SimpleIoc.Default.Register<RealTimeViewModel>();
        }

        public MainViewModel MainViewModel
        {
            get
            {
                // Returns the same MainViewModel on every call, as the other getters do for their
                // own types.
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        public UserInfoModel UserInfoModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<UserInfoModel>();
            }
        }

        public CaseListModel CaseListModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<CaseListModel>();
            }
        }

        public SignInViewModel SignInViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SignInViewModel>();
            }
        }
        public BindingControlViewModel BindingControlViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<BindingControlViewModel>();
            }
        }
        public LongRangeControlViewModel LongRangeControlViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LongRangeControlViewModel>();
            }
        }
        public OpenRecordModel OpenRecordModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<OpenRecordModel>();
            }
        }
        public DetailsModel DetailsModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DetailsModel>();
            }
        }
        public RealTimeViewModel RealTimeViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<RealTimeViewModel>();
            }
        }

        public static void Cleanup()
        {
        }
    }
}
