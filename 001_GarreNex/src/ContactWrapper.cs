/*
 * Holds a snapshot of one Lync contact's name, display name, company, SIP URI, activity and photo
 * for WPF binding, and keeps Activity and Photo current by listening for the contact's information
 * changes. Text fields are read once in the constructor through setContactItemString, which turns
 * a missing item into an empty string. Photo images are always built on the application's
 * dispatcher thread, using Dispatcher.Invoke when called from another thread, because WPF Image
 * objects belong to the thread that creates them. Only Photo and Activity raise PropertyChanged;
 * the other properties are plain auto-properties.
 */
using System;
using System.Linq;

using Microsoft.Lync.Model;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;
using System.ComponentModel;
using System.Windows;

namespace GarreNex
{
    public class ContactWrapper:INotifyPropertyChanged
    {
        private Microsoft.Lync.Model.Contact _Contact;
        private string _activity = "";
        private Image _photo;
        #region Properties

        public string Department { get; set; }
        public string FullName { get; set; }
        /// <summary>
        /// Get-only, so it can be set only in a constructor; the parameterless constructor leaves
        /// it null.
        /// </summary>
        public string Company { get; } 
        public Image Photo 
        {
            get
            {
                return this._photo;
            }
            set
            {
                this._photo = value;
                OnPropertyChanged("Photo");
            }
        }
        public string DisplayName { get; set; }
        public string SipAddress { get; set; }
        public string Activity 
        {
            get
            {
                return this._activity;
            }
            set
            {
                this._activity = value;
                OnPropertyChanged("Activity");
            }
        } 
        #endregion

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises nothing when no handler is attached, so setting properties in the constructor
        /// before anyone subscribes has no effect beyond storing the value.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        } 
        #endregion

        /// <summary>
        /// Used when no Lync contact is available. Only Photo is filled, with the default employee
        /// photo, and every text property stays at its default.
        /// </summary>
        public ContactWrapper()
        {
            if (System.Windows.Application.Current.Dispatcher.CheckAccess() == true)
            {
                this.Photo = FunctionHelper.DefaultEmployeePhoto;
            }
            else 
            {
                this.Photo = System.Windows.Application.Current.Dispatcher.Invoke(() => { return FunctionHelper.DefaultEmployeePhoto; });
            }
        }

        /// <summary>
        /// Subscribes first, then reads each field. A contact with no first or last name gets a
        /// FullName of a single space, because the two empty strings are still joined by one.
        /// </summary>
        public ContactWrapper(Microsoft.Lync.Model.Contact contact)
        {
            this._Contact = contact;

            this._Contact.ContactInformationChanged += new EventHandler<ContactInformationChangedEventArgs>(_Contact_ContactInformationChanged);

            
            string FirstName = setContactItemString(Microsoft.Lync.Model.ContactInformationType.FirstName);
            string LastName = setContactItemString(Microsoft.Lync.Model.ContactInformationType.LastName);
            FullName = FirstName + " " + LastName;
            Activity = setContactItemString(Microsoft.Lync.Model.ContactInformationType.Activity);
            Company = setContactItemString(Microsoft.Lync.Model.ContactInformationType.Company);
            DisplayName = setContactItemString(Microsoft.Lync.Model.ContactInformationType.DisplayName);
            // Uri is taken directly, without the empty-string fallback used for the other fields.
            SipAddress = this._Contact.Uri;

            if (System.Windows.Application.Current.Dispatcher.CheckAccess() == true)
            {
                this.Photo = setContactItemPhoto();
            }
            else
            {
                this.Photo = System.Windows.Application.Current.Dispatcher.Invoke(() => { return setContactItemPhoto(); });
            }

        }


        /// <summary>
        /// GetContactInformation returns an object, so ToString gives its text form. Only
        /// ItemNotFoundException is caught; any other exception reaches the caller.
        /// </summary>
        private string setContactItemString(Microsoft.Lync.Model.ContactInformationType type)
        {
            try
            {
                return this._Contact.GetContactInformation(type).ToString();
            }
            catch (Microsoft.Lync.Model.ItemNotFoundException)
            {
                return "";
            }
        }

        /// <summary>
        /// There are three outcomes. A photo stream gives an Image with a bitmap source, a null
        /// stream gives an Image with no Source, and any exception gives the default employee
        /// photo.
        /// </summary>
        private Image setContactItemPhoto()
        {
            Image photo = new Image();
            Stream stream;
            try
            {
                using (stream = _Contact.GetContactInformation(Microsoft.Lync.Model.ContactInformationType.Photo) as Stream)
                {
                    if (stream != null)
                    {
                        BitmapImage bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        // OnLoad makes EndInit read the whole stream into memory, which lets the
                        // using block dispose the stream right afterwards without breaking the
                        // bitmap.
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.StreamSource = stream;
                        bitmapImage.EndInit();
                        photo.Source = bitmapImage;
                    }
                }

            }
            catch (Exception)
            {
                photo = FunctionHelper.DefaultEmployeePhoto;
            }

            return photo;
        }


        

        /// <summary>
        /// Only Activity and Photo are refreshed. Changes to names, company or display name are
        /// ignored, so those properties keep their constructor values.
        /// </summary>
        private void _Contact_ContactInformationChanged(object sender, ContactInformationChangedEventArgs e)
        {
            if (e.ChangedContactInformation.Contains(ContactInformationType.Activity))
            {
                this.Activity = setContactItemString(ContactInformationType.Activity);
            }

            if (e.ChangedContactInformation.Contains(ContactInformationType.Photo))
            {
                if (System.Windows.Application.Current.Dispatcher.CheckAccess() == true)
                {
                    this.Photo = setContactItemPhoto();
                }
                else
                {
                    this.Photo = System.Windows.Application.Current.Dispatcher.Invoke(() => { return setContactItemPhoto(); });
                }
            }
        }
    }
}
