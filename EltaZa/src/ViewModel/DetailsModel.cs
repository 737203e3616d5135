/*
 * Holds the settings shown for one operating mode as a list of label and value pairs, plus a fixed
 * list of four choices for a combo box. The constructor builds the choice list and fills
 * PatternConfig for the default Model, "APCV". InItModelConfig always assigns a new collection
 * instead of clearing the old one, so bindings see a PatternConfig property change. Setting Model
 * only raises its own notification; PatternConfig is rebuilt only when InItModelConfig is called
 * afterwards.
 */
using EltaZa.Model;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;

namespace EltaZa.ViewModel
{
    public class DetailsModel : ViewModelBase
    {
        /// <summary>
        /// 模式配置集合
        /// </summary>
        private ObservableCollection<Detail> _PatternConfig;
        /// <summary>
        /// InItModelConfig replaces this whole collection; the setter skips the notification only
        /// when the very same instance is assigned again.
        /// </summary>
        public ObservableCollection<Detail> PatternConfig
        {
            get { return _PatternConfig; }
            set
            {
                if (Equals(PatternConfig, value))
                    return;
                _PatternConfig = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 模式列表
        /// </summary>
        private ObservableCollection<string> _ComboBoxList;
        /// <summary>
        /// The entries are added after the collection is assigned, so the view learns of them
        /// through the collection's own change events rather than through this setter.
        /// </summary>
        public ObservableCollection<string> ComboBoxList
        {
            get { return _ComboBoxList; }
            set
            {
                if (Equals(ComboBoxList, value))
                    return;
                _ComboBoxList = value;
                RaisePropertyChanged();
            }
        }

        public DetailsModel()
        {
            // Created before InItModelConfig runs, though the order does not matter because
            // InItModelConfig touches only PatternConfig.
            ComboBoxList = new ObservableCollection<string>();
            InItModelConfig();
            ComboBoxList.Add("全部");
            ComboBoxList.Add("第一条");
            ComboBoxList.Add("第二条");
            ComboBoxList.Add("第三条");

        }

        /// <summary>
        /// The default is "APCV", so a new instance starts with the ten APCV rows.
        /// </summary>
        private string _Model = "APCV";

        public string Model
        {
            get { return _Model; }
            set
            {
                if (string.Equals(_Model, value)) return;
                _Model = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Picks rows from a fixed table keyed by Model. Mode names are matched exactly and
        /// case-sensitively, and any value other than the six listed leaves PatternConfig as a new
        /// empty collection. For example, Model "T" yields five rows: the first value is
        /// "20.0cmH2O" and the third is "18bpm".
        /// </summary>
        public void InItModelConfig()
        {
            PatternConfig = new ObservableCollection<Detail>();
            switch (Model)
            {
                case "Auto":
                    PatternConfig.Add(new Detail("最高压力:", "20.0cmH2O"));
                    PatternConfig.Add(new Detail("最低压力:", "6.0cmH2O"));
                    PatternConfig.Add(new Detail("呼吸末压力卸载:", "1"));
                    break;
                case "AutoS":
                    PatternConfig.Add(new Detail("最高压力:", "20.0cmH2O"));
                    PatternConfig.Add(new Detail("最低压力:", "6.0cmH2O"));
                    PatternConfig.Add(new Detail("压力差:", "10cmH2O"));
                    PatternConfig.Add(new Detail("吸气斜率:", "3"));
                    PatternConfig.Add(new Detail("呼气触发:", "3"));
                    PatternConfig.Add(new Detail("呼吸灵敏度:", "3"));
                    break;
                case "ST":
                    PatternConfig.Add(new Detail("吸气压力:", "20.0cmH2O"));
                    PatternConfig.Add(new Detail("呼气压力", "6.0cmH2O"));
                    PatternConfig.Add(new Detail("备份频率:", "18bpm"));
                    PatternConfig.Add(new Detail("呼吸比:", "33%"));
                    PatternConfig.Add(new Detail("吸气斜率:", "3"));
                    PatternConfig.Add(new Detail("呼气触发:", "3"));
                    PatternConfig.Add(new Detail("呼吸灵敏度:", "3"));
                    break;
                case "T":
                    PatternConfig.Add(new Detail("吸气压力:", "20.0cmH2O"));
                    PatternConfig.Add(new Detail("呼气压力", "6.0cmH2O"));
                    PatternConfig.Add(new Detail("备份频率:", "18bpm"));
                    PatternConfig.Add(new Detail("呼吸比:", "33%"));
                    PatternConfig.Add(new Detail("吸气斜率:", "3"));
                    break;
                case "S":
                    PatternConfig.Add(new Detail("吸气压力:", "20.0cmH2O"));
                    PatternConfig.Add(new Detail("呼气压力", "6.0cmH2O"));
                    PatternConfig.Add(new Detail("吸气斜率:", "3"));
                    PatternConfig.Add(new Detail("呼气触发:", "3"));
                    PatternConfig.Add(new Detail("呼吸灵敏度:", "3"));
                    break;
                case "APCV":
                    PatternConfig.Add(new Detail("吸气压力:", "20.0cmH2O"));
                    PatternConfig.Add(new Detail("呼气压力:", "6.0cmH2O"));
                    PatternConfig.Add(new Detail("备份频率:", "18bpm"));
                    PatternConfig.Add(new Detail("吸气时长:", "1.2s"));
                    PatternConfig.Add(new Detail("吸气斜率:", "3"));
                    PatternConfig.Add(new Detail("呼吸触发:", "3"));
                    PatternConfig.Add(new Detail("吸气灵敏度:", "3"));
                    PatternConfig.Add(new Detail("目标潮气量:", "1200ml"));
                    PatternConfig.Add(new Detail("最大吸气压力:", "30.0cmH2O"));
                    PatternConfig.Add(new Detail("最小吸气压力:", "4.0cmH2O"));
                    break;

            }
        }

    }
}
