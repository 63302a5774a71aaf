/*
 * Defines home-page button layouts read from XML attributes, in two styles that share an icon
 * path. Each style's Clone builds a new instance that copies only its XML-backed attributes. The
 * calteno style adds observable sizes that views can bind to.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Xml.Serialization;
using GarreNex.Utils;

namespace GarreNex.Models
{
    public abstract class HomePageButtonLayout : ObservableObject, ICloneable
    {
        [XmlAttribute] public string iconPath { get; set; }
        public  abstract object Clone();

    }

    public class HomePageButtonDefaultLayout : HomePageButtonLayout
    {
        [XmlAttribute] public string color1 { get; set; }
        [XmlAttribute] public string color2 { get; set; }

        public override object Clone()
        {
            return new HomePageButtonDefaultLayout()
            {
                iconPath = iconPath,
                color1 = color1,
                color2 = color2
            };
        }
    }

    public partial class HomePageButtonCaltenoLayout : HomePageButtonLayout
    {
        [XmlAttribute] public string tintColor { get; set; }
        [XmlAttribute] public string fontColor { get; set; }
        /// <summary>
        /// The toolkit generator turns these fields into properties such as BgTintHeight that raise
        /// PropertyChanged, and the class must stay partial for it to work. XmlIgnore keeps them
        /// out of the XML.
        /// </summary>
        [XmlIgnore][ObservableProperty] private double _bgTintHeight;
        [XmlIgnore][ObservableProperty] private double _bgTintWidth;
        [XmlIgnore][ObservableProperty] private double _bgTintCanvasLeft;
        [XmlIgnore][ObservableProperty] private double _bgTintCanvasTop;
        [XmlIgnore][ObservableProperty] private double _borderHeight;
        [XmlIgnore][ObservableProperty] private double _borderWidth;

        public override object Clone()
        {
            // The six observable sizes are not copied, so a clone starts with all of them at 0.
            return new HomePageButtonCaltenoLayout()
            {
                iconPath = iconPath,
                tintColor = tintColor,
                fontColor = fontColor
            };
        }
    }

}
