/*
 * Keeps the current user's details in an info.ini file inside a folder received by message, under
 * the section userInfo. A "setFilePath" message fixes the path and loads the details into userInfo
 * through getUserConfig. A "setUserInfo" message stores the given details, writes them back
 * through setUserConfig, and then announces the change on "setWinTitle". setFilePath has to come
 * first, because both paths read filePath.
 */
using EltaZa.Model;
using EltaZa.Libs;
using GalaSoft.MvvmLight;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight.Messaging;

namespace EltaZa.ViewModel
{
    public class UserInfoModel : ViewModelBase
    {
        public UserInfoModel()
        {
            MessengerInstance.Register<UserInfo>(this, "setUserInfo", setUserInfo);
            MessengerInstance.Register<string>(this, "setFilePath", setFilePath);
        }

        /// <summary>
        /// A folder named records gives records\info.ini. Loading follows at once, so the bound
        /// userInfo reflects what that path holds.
        /// </summary>
        public void setFilePath(string path)
        {
            filePath = path + "\\info.ini";
            userInfo = getUserConfig();
        }

        public void setUserInfo(UserInfo u)
        {
            // Assigned before writing because setUserConfig reads the property. The write happens
            // even when the setter found the value unchanged.
            userInfo = u;
            setUserConfig();
        }
        public UserInfo getUserConfig()
        {
            setNodeName();
            UserInfo user = new UserInfo();
            user.Name = INIHelper.Read(nodeName, "Name", "", filePath);
            // A missing Birthday falls back to the text shown. The value is parsed with the
            // current culture, and text it cannot read makes Convert.ToDateTime throw.
            user.Birthday = Convert.ToDateTime(INIHelper.Read(nodeName, "Birthday", "1970/1/1 0:00:00", filePath));
            user.Sex = INIHelper.Read(nodeName, "Sex", "", filePath);
            user.Tel = INIHelper.Read(nodeName, "Tel", "", filePath);
            user.Neck = INIHelper.Read(nodeName, "Neck", "", filePath);
            user.BMI = INIHelper.Read(nodeName, "BMI", "", filePath);
            user.Weight = INIHelper.Read(nodeName, "Weight", "", filePath);
            user.Height = INIHelper.Read(nodeName, "Height", "", filePath);
            user.E_mail = INIHelper.Read(nodeName, "E_mail", "", filePath);
            user.Address = INIHelper.Read(nodeName, "Address", "", filePath);
            user.Commen = INIHelper.Read(nodeName, "Commen", "", filePath);
            return user;

        }

        void setUserConfig()
        {
            setNodeName();
            INIHelper.Write(nodeName, "Name", userInfo.Name, filePath);
            // Birthday is written in the current culture's format, so reading it back expects the
            // same culture. Age is written as well, but getUserConfig reads no Age key.
            INIHelper.Write(nodeName, "Birthday", userInfo.Birthday.ToString(), filePath);
            INIHelper.Write(nodeName, "Age", userInfo.Age.ToString(), filePath);
            INIHelper.Write(nodeName, "Sex", userInfo.Sex, filePath);
            INIHelper.Write(nodeName, "Tel", userInfo.Tel, filePath);
            INIHelper.Write(nodeName, "Neck", userInfo.Neck, filePath);
            INIHelper.Write(nodeName, "BMI", userInfo.BMI, filePath);
            INIHelper.Write(nodeName, "Weight", userInfo.Weight, filePath);
            INIHelper.Write(nodeName, "Height", userInfo.Height, filePath);
            INIHelper.Write(nodeName, "E_mail", userInfo.E_mail, filePath);
            INIHelper.Write(nodeName, "Address", userInfo.Address, filePath);
            INIHelper.Write(nodeName, "Commen", userInfo.Commen, filePath);
            // Sends an empty string; listeners on setWinTitle get only the signal that the details
            // were saved.
            MessengerInstance.Send<string>("", "setWinTitle");
        }
        void setNodeName()
        {
            // Every read and write goes to this one fixed section.
            nodeName = "userInfo";
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private UserInfo _userInfo;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _filePath;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _nodeName;

        public UserInfo userInfo
        {
            get => _userInfo;
            set
            {
                // object.Equals defers to UserInfo's Equals, so whether a distinct but equal
                // object notifies depends on that type.
                if (object.Equals(userInfo, value))
                    return;
                _userInfo = value;
                RaisePropertyChanged(nameof(userInfo));
            }
        }

        public string filePath
        {
            get => _filePath;
            set
            {
                if (string.Equals(_filePath, value, StringComparison.Ordinal))
                    return;
                _filePath = value;
                RaisePropertyChanged(nameof(filePath));
            }
        }

        private string nodeName
        {
            get => _nodeName;
            set
            {
                if (string.Equals(_nodeName, value, StringComparison.Ordinal))
                    return;
                _nodeName = value;
                RaisePropertyChanged(nameof(nodeName));
            }
        }
    }
}
