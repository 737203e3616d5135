/*
 * Holds a person's details for binding, mostly free-text fields plus a birthday and a nullable
 * age. Each setter skips equal values; otherwise it stores the value and raises PropertyChanged
 * with the property name. Birthday is the only setter with a side effect: it derives Age from the
 * new date through GetAgeByBirthdate before storing itself, so Age notifies before Birthday.
 */
using System;
using GalaSoft.MvvmLight;

namespace EltaZa.Model
{
    /// <summary>
    /// 病人信息类
    /// </summary>
    public class UserInfo : ViewModelBase
    {
        private string name;

        public string Name
        {
            get { return name; }
            set
            {
                if (string.Equals(name, value, StringComparison.Ordinal))
                    return;

                name = value;
                RaisePropertyChanged("Name");
            }
        }

        private DateTime birthday;

        private int? age;

        public int? Age
        {
            get { return age; }
            set
            {
                // Nullable.Equals treats two nulls as equal and treats null versus a number as a
                // change.
                if (Nullable.Equals(Age, value))
                    return;

                age = value;
                RaisePropertyChanged("Age");
            }
        }

        private string sex;

        public string Sex
        {
            get { return sex; }
            set
            {
                if (string.Equals(sex, value, StringComparison.Ordinal))
                    return;

                sex = value;
                RaisePropertyChanged("Sex");
            }
        }

        private string tel;

        public string Tel
        {
            get { return tel; }
            set
            {
                if (string.Equals(tel, value, StringComparison.Ordinal))
                    return;

                tel = value;
                RaisePropertyChanged("Tel");
            }
        }

        private string neck;

        public string Neck
        {
            get { return neck; }
            set
            {
                if (string.Equals(neck, value, StringComparison.Ordinal))
                    return;

                neck = value;
                RaisePropertyChanged("Neck");
            }
        }

        private string weight;

        public string Weight
        {
            get { return weight; }
            set
            {
                if (string.Equals(weight, value, StringComparison.Ordinal))
                    return;

                weight = value;
                RaisePropertyChanged("Weight");
            }
        }

        private string height;

        public string Height
        {
            get { return height; }
            set
            {
                if (string.Equals(height, value, StringComparison.Ordinal))
                    return;

                height = value;
                RaisePropertyChanged("Height");
            }
        }

        private string email;

        public string E_mail
        {
            get { return email; }
            set
            {
                if (string.Equals(email, value, StringComparison.Ordinal))
                    return;

                email = value;
                RaisePropertyChanged("E_mail");
            }
        }

        private string address;

        public string Address
        {
            get { return address; }
            set
            {
                if (string.Equals(address, value, StringComparison.Ordinal))
                    return;

                address = value;
                RaisePropertyChanged("Address");
            }
        }

        private string commen;

        public string Commen
        {
            get { return commen; }
            set
            {
                if (string.Equals(commen, value, StringComparison.Ordinal))
                    return;

                commen = value;
                RaisePropertyChanged("Commen");
            }
        }

        private string bmi;

        public string BMI
        {
            get { return bmi; }
            set
            {
                // BMI is stored as given; nothing in this class derives it from Weight or Height,
                // so it can disagree with them.
                if (string.Equals(bmi, value, StringComparison.Ordinal))
                    return;

                bmi = value;
                RaisePropertyChanged("BMI");
            }
        }

        public DateTime Birthday
        {
            get { return birthday; }
            set
            {
                if (DateTime.Equals(birthday, value))
                    return;

                // Age is computed from the incoming value, because the field still holds the old
                // date at this point; the age is worked out once against the current clock and is
                // not refreshed as time passes.
                Age = GetAgeByBirthdate(value);

                // GetAgeByBirthdate returns 0 both for a real age of zero and for out-of-range
                // results, so a birthday under a year ago, in the future, or over 100 years back
                // leaves Age null.
                if (Age == 0)
                    Age = null;

                birthday = value;
                RaisePropertyChanged("Birthday");
            }
        }

        /// <summary>
        /// 通过时间计算年龄
        /// </summary>
        public int GetAgeByBirthdate(DateTime birthdate)
        {
            // Uses local time, and only Year, Month and Day are compared, so the birthdate's Kind
            // is ignored.
            var now = DateTime.Now;

            var age = now.Year - birthdate.Year;

            // Subtracts one when this year's birthday has not yet arrived: with a year difference
            // of 34, a current month of 3 and a birth month of 5, the result is 33.
            if (now.Month < birthdate.Month ||
                now.Month == birthdate.Month && now.Day < birthdate.Day)
            {
                age--;
            }

            // Only results from 0 to 100 come back unchanged; negative or larger values collapse
            // to 0, which the Birthday setter then turns into null.
            return age >= 0 && age <= 100 ? age : 0;
        }
    }
}
