/*
 * A Grid-based control exposing Command, CommandParameter, Icon and Text as bindable properties.
 * Each property's propertyChanging callback passes the new value to the matching CLR setter. That
 * setter stores it in a private field and raises OnPropertyChanged, so the getters read the
 * fields, not GetValue. SomeImage and TextColor have fields and change notification but no
 * BindableProperty, so they cannot be targets of a binding.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;

namespace Zenvador.NormeTia.Core.Views
{
    public partial class NavigationItem : Grid
    {
        /// <summary>
        /// Registration defaults such as string.Empty never pass through the callback, so the
        /// backing field stays null until a value is actually set.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(string), typeof(NavigationItem), string.Empty, BindingMode.OneWay,
            propertyChanging: (bindable, oldValue, newValue) => ((NavigationItem)bindable).CommandParameter = (string)newValue);

        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(NavigationItem), string.Empty, BindingMode.OneWay,
            propertyChanging: (bindable, oldValue, newValue) => ((NavigationItem)bindable).Icon = (string)newValue);

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(NavigationItem), string.Empty, BindingMode.OneWay,
            propertyChanging: (bindable, oldValue, newValue) => ((NavigationItem)bindable).Text = (string)newValue);

        /// <summary>
        /// Command defaults to null, and the callback casts the incoming value straight to
        /// ICommand.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(NavigationItem), null, BindingMode.OneWay,
            propertyChanging: (bindable, oldValue, newValue) => ((NavigationItem)bindable).Command = (ICommand)newValue);

        private string _commandParameter;
        /// <summary>
        /// TextColor is held as a hex string rather than a Color, and starts with this value.
        /// </summary>
        private string _textColor = "#ffc225";
        private string _icon;
        private string _someImage;
        private string _text;
        private ICommand _command;

        public NavigationItem()
        {
            InitializeComponent();
        }

       
        /// <summary>
        /// Every setter raises the notification on each assignment, even when the value is
        /// unchanged.
        /// </summary>
        public string CommandParameter
        {
            get => _commandParameter;
            set
            {
                _commandParameter = value;
                OnPropertyChanged(nameof(CommandParameter));
            }
        }

        public string Icon
        {
            get => _icon;
            set
            {
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        /// <summary>
        /// SomeImage has no BindableProperty, so it can only be assigned in code or as a plain XAML
        /// attribute.
        /// </summary>
        public string SomeImage
        {
            get => _someImage;
            set
            {
                _someImage = value;
                OnPropertyChanged(nameof(SomeImage));
            }
        }
        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        public string TextColor
        {
            get => _textColor;
            set
            {
                _textColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }

        public ICommand Command
        {
            get => _command;
            set
            {
                _command = value;
                OnPropertyChanged(nameof(Command));
            }
        }

    }
}
