/*
 * Drives the device-binding screen: it loads the devices bound to the current user and lets the
 * user bind a new SN, replace the SN of an existing device or delete a device. Each result is
 * reported through MyMessageBox. Work starts when a "GetUsersEquipmentList" message arrives; its
 * handler reads the user ID from config.ini, fills the device list and loads the localized prompt
 * texts that the commands show later. _BindingSN or _UpDateSN has to run before _BindingButtonYes,
 * because they set the BindingUpdate mode string that the submit step branches on. After every
 * successful server call the list is fetched again from WebApi.
 */
using EltaZa.Views;
using DP.DBUtility;
using DRATEREX.Model;
using EltaZa.Libs;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EltaZa.ViewModel.SignInView
{
    public class BindingControlViewModel : ViewModelBase
    {
        static volatile SnowflakeIdWorker idWorker = new SnowflakeIdWorker(1, 1);

        /// <summary>
        /// 保存绑定操作
        /// </summary>
        string BindingUpdate;
        /// <summary>
        /// 修改设置信息的对象
        /// </summary>
        CustomerEquipment updateEquipmentInfo;

        /// <summary>
        /// The localized prompt strings stay null until InitLanguage runs from the message handler.
        /// The user ID field is filled by the same handler.
        /// </summary>
        string snTitleText;
        List<CustomerEquipment> equipmentInfos;
        string snCode;
        string changeTheDevice;
        string bindingDevice;
        string operationSuccessful;
        string operationFailed;
        string deleteDevice;

        /// <summary>
        /// SN码标题提示文字
        /// </summary>
        public string SNTitleText
        {
            get => snTitleText;
            set
            {
                if (string.Equals(snTitleText, value))
                    return;
                snTitleText = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 用户搜过的设备集合
        /// </summary>
        public List<CustomerEquipment> usersEquipmentInfosList
        {
            get => equipmentInfos;
            set
            {
                if (Equals(usersEquipmentInfosList, value))
                    return;
                equipmentInfos = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// SN码
        /// </summary>
        public string SNCode
        {
            get => snCode;
            set
            {
                if (string.Equals(snCode, value))
                    return;
                snCode = value;
                // Changing the SN text also raises a change for the BindingButtonYes command name.
                // A view bound to that command then re-reads it whenever the typed SN changes.
                RaisePropertyChanged("BindingButtonYes");
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 点击绑定SN码提交按钮
        /// </summary>
        public RelayCommand<object> BindingButtonYes => new RelayCommand<object>(_BindingButtonYes);

        /// <summary>
        /// 更换SN
        /// </summary>
        public RelayCommand<CustomerEquipment> UpDateSN => new RelayCommand<CustomerEquipment>(_UpDateSN);

        public RelayCommand<object> BindingSN => new RelayCommand<object>(_BindingSN);

        /// <summary>
        /// 删除SN
        /// </summary>
        public RelayCommand<CustomerEquipment> DeleteSN => new RelayCommand<CustomerEquipment>(_DeleteSN);

        #region 多语言提示文字
        /// <summary>
        /// 更换设备
        /// </summary>
        string ChangeTheDevice
        {
            get => changeTheDevice;
            set
            {
                if (string.Equals(changeTheDevice, value))
                    return;
                changeTheDevice = value;
                // These private text properties raise changes for the command names whose messages
                // use their text, as well as for their own name.
                RaisePropertyChanged("UpDateSN");
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// 绑定设备
        /// </summary>
        string BindingDevice
        {
            get => bindingDevice;
            set
            {
                if (string.Equals(bindingDevice, value))
                    return;
                bindingDevice = value;
                RaisePropertyChanged("BindingSN");
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 操作成功
        /// </summary>
        string OperationSuccessful
        {
            get => operationSuccessful;
            set
            {
                if (string.Equals(operationSuccessful, value))
                    return;
                operationSuccessful = value;
                RaisePropertyChanged("BindingButtonYes");
                RaisePropertyChanged("DeleteSN");
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 操作失败
        /// </summary>
        string OperationFailed
        {
            get => operationFailed;
            set
            {
                if (string.Equals(operationFailed, value))
                    return;
                operationFailed = value;
                RaisePropertyChanged("BindingButtonYes");
                RaisePropertyChanged("DeleteSN");
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 删除设备
        /// </summary>
        string DeleteDevice
        {
            get => deleteDevice;
            set
            {
                if (string.Equals(deleteDevice, value))
                    return;
                deleteDevice = value;
                RaisePropertyChanged("DeleteDevice");
            }
        }
        #endregion

        /// <summary>
        /// 用户ID
        /// </summary>
        string userId;

        private void _DeleteSN(CustomerEquipment u)
        {
            // Deletes the binding identified by the item's CustomerId and EquipmentId. On success
            // the whole list is reloaded from the server for the stored userId instead of the item
            // being removed locally.
            bool result = WebApi.DeleteUserEquip(u.CustomerId, u.EquipmentId);
            if (result)
            {
                //更新列表
                usersEquipmentInfosList = GetUserEquipments(userId);
                //提示操作成功
                MyMessageBox.Show(OperationSuccessful);
            }
            else
            {
                //提示操作失败
                MyMessageBox.Show(OperationFailed);
            }
        }

        /// <summary>
        /// 获取用户
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        private List<CustomerEquipment> GetUserEquipments(string userId)
        {
            // The result replaces usersEquipmentInfosList wholesale; because List equality is by
            // reference, a different list instance raises a change for the bound view.
            return WebApi.GetUserEquipments(userId);
        }

        /// <summary>
        /// 绑定SN
        /// </summary>
        /// <param name="obj"></param>
        private void _BindingSN(object obj)
        {
            // Switches to bind mode, clears the SN box and sets the bind title. The caller passes
            // the Border that holds the input form, and the form is made visible directly here.
            BindingUpdate = "binding";
            SNCode = "";
            SNTitleText = BindingDevice;
            ((Border)obj).Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 更换SN
        /// </summary>
        /// <param name="u"></param>
        private void _UpDateSN(CustomerEquipment u)
        {
            // Switches to update mode and pre-fills the device's current SN. Only the EquipmentId
            // is copied into updateEquipmentInfo, which is all the later UpdateEquipment call
            // reads. The input form is opened through the "ShowSNBindingBox" message rather than
            // through a Border parameter.
            BindingUpdate = "upDate";
            SNCode = u.SN;
            SNTitleText = ChangeTheDevice;
            updateEquipmentInfo = new CustomerEquipment();
            updateEquipmentInfo.EquipmentId = u.EquipmentId;
            Messenger.Default.Send("", "ShowSNBindingBox");
        }

        /// <summary>
        /// 绑定SN码提交点击
        /// </summary>
        /// <param name="obj"></param>
        private void _BindingButtonYes(object obj)
        {
            // Returns without doing anything when no connection is available or the SN is null; an
            // empty string still passes this check.
            if (!Libs.Utils.IsInternetAvailable() || SNCode == null)
                return;
            //检查输入的SN码是否可用
            Equipment equipment = WebApi.GetEquipment($"sn='{SNCode.Replace("'", "''")}'");
            // The SN is embedded in a quoted filter with single quotes doubled, so A'B becomes
            // sn='A''B'. Any existing equipment with that SN stops the submit and shows the
            // AlreadyExists resource text.
            if (equipment != null)
            {
                MyMessageBox.Show(Application.Current.Resources["AlreadyExists"].ToString());
                return;
            }

            #region 是否修改设备信息
            //是否修改设备信息
            if (BindingUpdate == "upDate")
            {
                // Update mode sends the new SN to the server with the EquipmentId saved by
                // _UpDateSN. The user sees only the generic success or failure text, not the msg
                // returned by the call.
                updateEquipmentInfo.SN = SNCode;

                string msg;
                bool isOk = WebApi.UpdateEquipment(updateEquipmentInfo.EquipmentId, SNCode, out msg);
                if (isOk)
                {
                    //更新列表
                    usersEquipmentInfosList = GetUserEquipments(userId);
                    //返回设备列表
                    ((Border)obj).Visibility = Visibility.Hidden;
                    //提示操作成功
                    MyMessageBox.Show(OperationSuccessful);
                }
                else
                {
                    //提示操作失败
                    MyMessageBox.Show(OperationFailed);
                }
            }
            #endregion

            #region 绑定
            // The two branches never both run, because BindingUpdate holds only one mode string at
            // a time. If neither _BindingSN nor _UpDateSN ran first, BindingUpdate is null and
            // nothing is submitted.
            if (BindingUpdate == "binding")
            {
                //绑定
                string msg;
                // Binds the entered SN to the user ID that was read from config.ini when the list
                // was loaded.
                bool isBindingOk = WebApi.BindUserEquip(userId, SNCode, out msg);

                if (isBindingOk)
                {
                    usersEquipmentInfosList = GetUserEquipments(userId);//更新绑定设备列表
                    ((Border)obj).Visibility = Visibility.Hidden;//返回绑定列表
                    MyMessageBox.Show(OperationSuccessful);//绑定成功
                }
                else
                {
                    MyMessageBox.Show(OperationFailed);//绑定失败
                }
            }
            #endregion
        }

        /// <summary>
        /// 获取用户绑定的SN
        /// </summary>
        /// <param name="s"></param>
        private void _GetUsersEquipmentList(string s)
        {
            #region 获取用户ID

            // Reads the user ID from config.ini in the program root directory, with an empty
            // default. Every later list fetch and bind call uses this value.
            userId = Libs.INIHelper.Read("UserId", "userId", "", global::Libs.SimpleFilesTool.ProgramRootDirectory + "\\config.ini");
            //查询绑定当前ID的设备
            usersEquipmentInfosList = GetUserEquipments(userId);
            #endregion

            // The prompt texts are read from the application resources each time the message
            // arrives, so changed resource text is picked up on the next request.
            InitLanguage();
        }

        /// <summary>
        /// 初始化文字
        /// </summary>
        private void InitLanguage()
        {
            #region 多语言提示文字

            //更换设备
            ChangeTheDevice = Application.Current.Resources["ChangeTheDevice"].ToString();
            //绑定设备
            BindingDevice = Application.Current.Resources["BindingDevice"].ToString();
            //操作成功
            OperationSuccessful = Application.Current.Resources["OperationSuccessful"].ToString();
            //操作失败
            OperationFailed = Application.Current.Resources["OperationFailed"].ToString();
            //删除设备
            DeleteDevice = Application.Current.Resources["DeleteDevice"].ToString();
            #endregion
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public BindingControlViewModel()
        {
            // Registers the loader for the "GetUsersEquipmentList" token. Until that message is
            // sent, userId, the device list and the prompt texts stay unset.
            Messenger.Default.Register<string>(this, "GetUsersEquipmentList", _GetUsersEquipmentList);
        }
    }
}
