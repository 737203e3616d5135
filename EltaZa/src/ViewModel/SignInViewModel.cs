/*
 * Holds the sign-in form's user name, password text and sign-in flag as bindable properties; the
 * constructor does nothing, and no credential check happens here.
 */
using GalaSoft.MvvmLight;
using System;
using System.Runtime.CompilerServices;

namespace EltaZa.ViewModel
{
    public class SignInViewModel : ViewModelBase
    {
        public SignInViewModel()
        {

        }

        public string UserName
        {
            get => _UserName;
            set
            {
                // Ordinal comparison means values that differ only in case, such as Admin and
                // admin, count as a change and notify.
                if (string.Equals(_UserName, value, StringComparison.Ordinal))
                    return;
                _UserName = value;
                RaisePropertyChanged(nameof(UserName));
            }
        }

        public string PassWorld
        {
            get => _PassWorld;
            set
            {
                if (string.Equals(_PassWorld, value, StringComparison.Ordinal))
                    return;
                _PassWorld = value;
                RaisePropertyChanged(nameof(PassWorld));
            }
        }

        public bool SignInState
        {
            get => _SignInState;
            set
            {
                if (_SignInState == value)
                    return;
                _SignInState = value;
                RaisePropertyChanged(nameof(SignInState));
            }
        }

        private string _UserName;

        private string _PassWorld;

        private bool _SignInState;
    }
}
