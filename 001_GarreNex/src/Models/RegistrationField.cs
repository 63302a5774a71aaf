using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using GarreNex.Utils;

namespace GarreNex.Models
{
    public partial class RegistrationField : ObservableObject, INotifyDataErrorInfo
    {
        /// <summary>
        /// These XML attributes come from the field definition. type and TypeEnum are separate
        /// members, and only TypeEnum is read by the validation below.
        /// </summary>
        [XmlAttribute]
        public string id { get; set; }
        [XmlAttribute]
        public string name { get; set; }
        [XmlAttribute]
        public bool required { get; set; }
        [XmlAttribute]
        public string type { get; set; }
        [XmlAttribute]
        public string sourcefile { get; set; }
        [XmlIgnore]
        [ObservableProperty]
        private string _label;
        /// <summary>
        /// The generated FieldValue setter calls OnFieldValueChanged after storing the value, so
        /// every edit is validated at once.
        /// </summary>
        [XmlIgnore]
        [ObservableProperty]
        private string _fieldValue;
        [XmlIgnore]
        private bool _isNDAAccepted;
        [XmlIgnore]
        public bool IsNDAAccepted
        {
            get => _isNDAAccepted;
            // Equal values return early. A real change notifies NDAError and HasNDAError, whose
            // getters derive from this flag.
            set
            {
                if (value == _isNDAAccepted)
                    return;
                _isNDAAccepted = value;
                OnPropertyChanged(nameof(NDAError));
                OnPropertyChanged(nameof(HasNDAError));
            }
        }
        [XmlIgnore]
        public bool IsFieldClickableType { get; set; }
        [XmlIgnore]
        public bool IsShowRadioButtonField { get; set; }
        [XmlIgnore]
        public bool IsFieldTextboxEnabled { get; set; }
        [XmlIgnore]
        public RegistrationFieldTypeEnum TypeEnum { get; set; }
        [XmlIgnore]
        public bool HasErrors => _validationErrors.Count > 0;
        [XmlIgnore]
        public string NDAError
        {
            // The text is filled whenever the flag is false, even for fields with no radio button;
            // with Label "Terms" it reads "Terms must be agreed to." HasNDAError adds the
            // radio-button condition.
            get => IsNDAAccepted == false ? $"{Label} must be agreed to." : string.Empty;
        }
        [XmlIgnore]
        public bool HasNDAError => IsShowRadioButtonField && IsNDAAccepted == false;

        /// <summary>
        /// Error lists are keyed by property name. A key is present only while its list is
        /// non-empty, which HasErrors relies on.
        /// </summary>
        private readonly Dictionary<string, ICollection<string>> _validationErrors = new Dictionary<string, ICollection<string>>();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            OnPropertyChanged(nameof(HasErrors));
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null or empty name, or a name with no errors, yields null rather than an empty
            // list.
            if (string.IsNullOrEmpty(propertyName) || !_validationErrors.ContainsKey(propertyName)) return null;
            return _validationErrors[propertyName];
        }

        /// <summary>
        /// ErrorsChanged and a HasErrors notification are raised even when nothing changed, for
        /// example when clearing an already clean field.
        /// </summary>
        private void SetErrors(string key, ICollection<string> errors)
        {
            if (errors.Any()) _validationErrors[key] = errors;
            else _validationErrors.Remove(key);

            OnErrorsChanged(key);
        }

        partial void OnFieldValueChanged(string value)
        {
            var errors = new List<string>(3);

            switch (value)
            {
                case null:
                    break;
                case var _ when TypeEnum == RegistrationFieldTypeEnum.Textbox ||
                                TypeEnum == RegistrationFieldTypeEnum.Email ||
                                TypeEnum == RegistrationFieldTypeEnum.DirLookup:
                {
                    // For a required field, "ab" (length 2) fails and "abc" passes; "" also fails
                    // here.
                    if (required && value?.Length <= 2)
                        errors.Add($"{Label} must be more than 2 characters.");

                    // The length test skips the empty string, so an empty optional email stays
                    // valid and an empty required one gets only the length error.
                    if (TypeEnum == RegistrationFieldTypeEnum.Email && !FnHelpers.isValidEmailFormat(value) && value.Length > 0)
                        errors.Add("Invalid Email.");

                    if (value.Length > 200)
                        errors.Add($"{Label} must be less than 200 characters.");

                    break;
                }
                // Other field types, and a null value, collect no errors, so a change to them
                // clears any previous ones.
                default:
                    break;
            }

            SetErrors(nameof(FieldValue), errors);
        }
    }
}
