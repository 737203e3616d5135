/*
 * Backs the sign-in and registration panels. Sign-in calls WebApi.Login, then stores the returned
 * user id in config.ini under the program root, or blanks it on failure. The constructor reads
 * that id back to prefill the sign-in name. Registration needs a verification code: a "GetCode"
 * string message on the default Messenger sends an SMS and stores both the code and the phone it
 * went to. The submit command checks both before calling WebApi.RegistUser. Both panel commands
 * take the panel's Border as their parameter and show or hide it.
 */
using DP.DBUtility;
using DRATEREX.Model;
using EltaZa.Libs;
using EltaZa.Views;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Libs;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EltaZa.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        private string _SignInUserName;

        public string SignInUserName
        {
            get { return _SignInUserName; }
            set
            {
                if (string.Equals(_SignInUserName, value)) return;
                _SignInUserName = value;
                // Raising a change for the command name makes bindings read the getter again,
                // which hands out a fresh RelayCommand.
                RaisePropertyChanged("SignInButtonYes");
                RaisePropertyChanged("SignInUserName");
            }
        }

        private string _SignInPassword;

        public string SignInPassword
        {
            get { return _SignInPassword; }
            set
            {
                if (string.Equals(_SignInPassword, value)) return;
                _SignInPassword = value;
                RaisePropertyChanged("SignInButtonYes");
                RaisePropertyChanged("SignInPassword");
            }
        }

        private bool _IsSignIn;

        public bool IsSignIn
        {
            get { return _IsSignIn; }
            set
            {
                if (_IsSignIn == value) return;
                _IsSignIn = value;
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// Each read creates a new command with no CanExecute, so this view model never disables
        /// the button.
        /// </summary>
        public RelayCommand<object> SignInButtonYes
        {
            get { return new RelayCommand<object>(_SignInButtonYes); }
        }

        private void _SignInButtonYes(object obj)
        {
            // Login yields null for a rejected account; the stored user id is then overwritten
            // with an empty string so no earlier account stays remembered.
            var user = WebApi.Login(SignInUserName, SignInPassword);
            if (user == null)
            {
                MyMessageBox.Show(App.Current.Resources["WrongAccount"].ToString());
                INIHelper.Write("UserId", "userId", "", SimpleFilesTool.ProgramRootDirectory + "\\config.ini");


                IsSignIn = false;
            }
            else
            {

                ((Border)obj).Visibility = Visibility.Hidden;
                // The Border cast before this line throws if the parameter is anything else, and
                // then nothing is written. Persisting the id lets the constructor restore the
                // sign-in name on the next start.
                INIHelper.Write("UserId", "userId", user.UserId, SimpleFilesTool.ProgramRootDirectory + "\\config.ini");

                IsSignIn = true;
                MyMessageBox.Show(App.Current.Resources["OperationSuccessful"].ToString());



            }
        }



        private string _UserId;

        public string UserId
        {
            get { return _UserId; }
            set
            {
                if (string.Equals(_UserId, value)) return;
                _UserId = value;
                RaisePropertyChanged();
            }
        }

        private string _UserName;

        public string UserName
        {
            get { return _UserName; }
            set
            {
                if (string.Equals(_UserName, value)) return;
                _UserName = value;
                RaisePropertyChanged("RegisterBtnSubmit");
                RaisePropertyChanged();
            }
        }

        private string _Phone;

        public string Phone
        {
            get { return _Phone; }
            set
            {
                if (string.Equals(_Phone, value)) return;
                _Phone = value;
                RaisePropertyChanged("RegisterBtnSubmit");
                RaisePropertyChanged();

            }
        }

        private string _Password;

        public string Password
        {
            get { return _Password; }
            set
            {
                if (string.Equals(_Password, value)) return;
                _Password = value;
                RaisePropertyChanged("RegisterBtnSubmit");
                RaisePropertyChanged();
            }
        }

        private string _Password2;

        public string Password2
        {
            get { return _Password2; }
            set
            {
                if (string.Equals(_Password2, value)) return;
                _Password2 = value;
                RaisePropertyChanged("RegisterBtnSubmit");
                RaisePropertyChanged();
            }
        }

        private string _Code;

        public string Code
        {
            get { return _Code; }
            set
            {
                if (string.Equals(_Code, value)) return;
                _Code = value;
                RaisePropertyChanged("RegisterBtnSubmit");
                RaisePropertyChanged();
            }
        }

        private string _getCodePhone;

        /// <summary>
        /// The phone number the last code was sent to. Submit compares it with Phone, so editing
        /// Phone after requesting a code makes the code check fail.
        /// </summary>
        private string getCodePhone
        {
            get { return _getCodePhone; }
            set
            {
                if (string.Equals(_getCodePhone, value)) return;
                _getCodePhone = value;
                RaisePropertyChanged("RegisterBtnSubmit");
                RaisePropertyChanged();
            }
        }

        private string _ServerCode;

        /// <summary>
        /// The code returned by SmsHelper.SendSmsCode, compared ordinally and case-sensitively with
        /// the typed Code.
        /// </summary>
        private string ServerCode
        {
            get { return _ServerCode; }
            set
            {
                if (string.Equals(_ServerCode, value)) return;
                _ServerCode = value;
                RaisePropertyChanged("RegisterBtnSubmit");
                RaisePropertyChanged();
            }
        }

        private static volatile SnowflakeIdWorker idWorker = new SnowflakeIdWorker(1, 1);

        private DateTime _CreateTime;

        public DateTime CreateTime
        {
            get { return _CreateTime; }
            set
            {
                if (_CreateTime.Equals(value))
                    return;
                this._CreateTime = value;
                RaisePropertyChanged();
            }
        }



        public RelayCommand<object> RegisterBtnSubmit
        {
            get { return new RelayCommand<object>(_RegisterBtnSubmit); }
        }

        public RelayCommand<object> RegisterShowClick
        {
            get { return new RelayCommand<object>(_RegisterShowClick); }
        }

        /// <summary>
        /// Opens the registration panel with empty inputs. getCodePhone and ServerCode keep their
        /// values, so a code requested earlier still passes if the same phone is typed again.
        /// </summary>
        private void _RegisterShowClick(object obj)
        {
            ((Border)obj).Visibility = Visibility.Visible;

            UserName = null;

            Password = null;

            Password2 = null;

            Phone = null;

            Code = null;
        }

        /// <summary>
        /// Handles the "GetCode" Messenger token. The message string itself is ignored and the
        /// current Phone is used. The phone is recorded first, which ties the returned code to that
        /// number.
        /// </summary>
        private void _GetCode(string s)
        {
            getCodePhone = Phone;
            ServerCode = Dos.Common.SmsHelper.SendSmsCode(Phone, 300);

        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, each showing its own resource
        /// message: name, phone, code, passwords. Example: with Phone "123" and a code sent to
        /// "456", the code check fails even when Code equals ServerCode. If no code was ever
        /// requested, getCodePhone is null and a non-empty Phone never matches it.
        /// </summary>
        private void _RegisterBtnSubmit(object obj)
        {
            if (string.IsNullOrEmpty(UserName))
            {
                MyMessageBox.Show(App.Current.Resources["WrongAccount"].ToString());
            }
            else if (string.IsNullOrEmpty(Phone))
            {
                MyMessageBox.Show(App.Current.Resources["WrongPhone"].ToString());
            }
            else if ((!string.Equals(Code, ServerCode)) || (!string.Equals(getCodePhone, Phone)))
            {
                MyMessageBox.Show(App.Current.Resources["ValidCodeError"].ToString());
            }
            else if (Password == null || !Equals(Password, Password2))
            {
                // Password2 must equal Password by value, and a null Password is rejected even
                // when Password2 is also null.
                MyMessageBox.Show(App.Current.Resources["WrongPassword"].ToString());
            }
            else
            {
                bool registered;
                string error;
                registered = WebApi.RegistUser(UserName, Password, Phone, out error);


                if (!registered)
                {
                    // The error text is compared with two exact server messages; any other text,
                    // including null, keeps the generic OperationFailed message.
                    string message = App.Current.Resources["OperationFailed"].ToString();
                    if (error == "用户名已存在")
                    {
                        message = App.Current.Resources["UserNameAlreadyExists"].ToString();
                    }
                    if (error == "手机号已存在")
                    {
                        message = App.Current.Resources["PhoneExist"].ToString();
                    }
                    MyMessageBox.Show(message);
                }
                else
                {
                    // The panel is hidden only after a successful registration; on any failure it
                    // stays open with the inputs intact.
                    MyMessageBox.Show(App.Current.Resources["OperationSuccessful"].ToString());
                    ((Border)obj).Visibility = Visibility.Hidden;
                }

            }
        }

        public MainViewModel()
        {
            IsSignIn = false;
            // The subscription lasts as long as this view model, and a sender must use exactly the
            // "GetCode" token for _GetCode to run.
            Messenger.Default.Register<string>(this, "GetCode", _GetCode);

            // A missing key gives an empty id to GetSYS_User. SignInUserName is set only when a
            // user comes back, and IsSignIn stays false either way.
            string userid = INIHelper.Read("UserId", "userId", "", SimpleFilesTool.ProgramRootDirectory + "\\config.ini");
            var user = WebApi.GetSYS_User(userid);
            if (user != null)
            {
                SignInUserName = user.UserName;
            }

        }
    }
}
