using System;
using MvvmCross.ViewModels;
using Selsavia.Core.Interfaces;

namespace Selsavia.Core.ViewModels.Cells
{
    /// <summary>
    /// One row of a picker list; IsSelected drives the row's check mark.
    /// </summary>
    public abstract class DropDownItemViewModel : MvxViewModel, IDropDownItemViewModel
    {
        private bool _isSelected;
        private string _name;

        protected DropDownItemViewModel(string name)
        {
            _name = name;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public override string ToString() => Name;
    }

    /// <summary>
    /// Code is the culture name for app languages and the Bible API language id for Bible languages.
    /// </summary>
    public class LanguageViewModel : DropDownItemViewModel
    {
        public LanguageViewModel(string name, string code) : base(name)
        {
            Code = code;
        }

        public string Code { get; set; }
    }

    /// <summary>
    /// Code is the Bible id.
    /// </summary>
    public class BibleViewModel : DropDownItemViewModel
    {
        public BibleViewModel(string name, string code) : base(name)
        {
            Code = code;
        }

        public string Code { get; set; }
    }

    /// <summary>
    /// Takes the code first, then the display name.
    /// </summary>
    public class CountryViewModel : DropDownItemViewModel
    {
        public CountryViewModel(string code, string name) : base(name)
        {
            Code = code;
        }

        public string Code { get; set; }
    }

    /// <summary>
    /// A time of day offered for the daily reminder; Code names the choice ("9" is 09:00).
    /// </summary>
    public class HourViewModel : DropDownItemViewModel
    {
        public HourViewModel(string name, string code, TimeSpan hour) : base(name)
        {
            Code = code;
            Hour = hour;
        }

        public string Code { get; set; }
        public TimeSpan Hour { get; set; }
    }

    /// <summary>
    /// Code is the report reason number stored with the report.
    /// </summary>
    public class ReportReasonViewModel : DropDownItemViewModel
    {
        public ReportReasonViewModel(string name, int code) : base(name)
        {
            Code = code;
        }

        public int Code { get; set; }
    }
}
