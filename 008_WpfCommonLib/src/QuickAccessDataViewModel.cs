/*
 * Holds quick-access entries that XmlSerializer reads and writes under a datalist root, with an
 * optional updatedate and repeated data elements. Each entry raises PropertyChanged when Name,
 * ImageData, Order, Type or Visible is assigned, so bound views refresh; the other properties
 * raise nothing. ImageData is kept out of the XML, so a deserialized entry has no image until code
 * sets it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace WpfCommonLib;

[XmlRoot("datalist")]
public class QuickAccessDataListClass
{
    [XmlElement("updatedate")]
    public System.DateTime? UpdateDate { get; set; } = null;

    [XmlElement("data")]
    public List<QuickAccessDataViewModel> QuickAccessDataList { get; set; }
}
public class QuickAccessDataViewModel : INotifyPropertyChanged, System.ICloneable
{
    public object Clone()
    {
        // This is a shallow copy: the clone shares the same ImageData object and, because the
        // event field is copied too, the same PropertyChanged subscribers.
        return MemberwiseClone();
    }
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(params string[] names)
    {
        // Copying the handler to a local first means a subscriber removed between the null check
        // and the calls cannot cause a null invocation.
        PropertyChangedEventHandler propertyChanged = PropertyChanged;
        if (propertyChanged == null)
        {
            return;
        }
        foreach (string name in names)
        {
            propertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    protected void OnPropertyChanged<T>(params Expression<Func<T>>[] propertyExpression)
    {
        // Each expression body must be a member access such as () => Name; any other body throws
        // InvalidCastException at this cast.
        OnPropertyChanged(propertyExpression.Select(ex => ((MemberExpression)ex.Body).Member.Name).ToArray<string>());
    }

    private string _Name = null;
    private BitmapImage _ImageData = null;

    private bool _Visible;
    private int? _Order = null;

    private int _Type = 0;

    [XmlAttribute("id")]
    public string Uid { get; set; }

    [XmlElement("name")]
    public string Name
    {
        get => _Name;
        set
        {
            if (_Name != value)
            {
                _Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
    }

    [XmlElement("isbookmark")]
    public bool IsBoomarkLink { get; set; } = false;

    [XmlElement("imgpath")]
    public string ImagePath { get; set; } = null;

    [XmlIgnore]
    public BitmapImage ImageData
    {
        get => _ImageData;
        set
        {
            if (_ImageData != value)
            {
                _ImageData = value;
                OnPropertyChanged(nameof(ImageData));
            }
        }
    }

    [XmlElement("command")]
    public string Command { get; set; } = null;

    [XmlElement("visible")]
    public bool Visible
    {
        get => _Visible;
        set
        {
            // Unlike the other notifying setters, this one raises PropertyChanged on every
            // assignment, even when the value is unchanged.
            _Visible = value;
            OnPropertyChanged(nameof(Visible));
        }
    }

    [XmlElement("order")]
    public int? Order 
    {
        get => _Order;
        set
        {
            if (_Order != value)
            {
                _Order = value;
                OnPropertyChanged(nameof(Order));
            }
        }
    }

    [XmlElement("type")]
    public int Type
    {
        get => _Type;
        set
        {
            if (_Type != value)
            {
                _Type = value;
                OnPropertyChanged(nameof(Type));
            }
        }
    }

    [XmlElement("isdefoultbookmark")]
    public bool IsDefaultBoomark { get; set; } = false;

    public override string ToString()
    {
        return this.Name;
    }
}
