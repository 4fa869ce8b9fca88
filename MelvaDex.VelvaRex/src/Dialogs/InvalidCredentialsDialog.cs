/*
 * Builds the credentials dialog's view tree in code: the messages swap on
 * IsForgotLoginDetailsRequest, the entry fields show on ShowEntryControls and lock while IsBusy,
 * and a busy indicator sits over the stack inside a grid.
 */
using System;
using MelvaDex.CommonCode.AttachedProperties;
using MelvaDex.CommonCode.Behaviors;
using MelvaDex.CommonCode.Converters;
using MelvaDex.CommonCode.CustomControls;
using MelvaDex.VelvaRex.MarkupExtensions;
using Prism.Services.Dialogs.Xaml;
using Xamarin.Forms;

namespace MelvaDex.VelvaRex.Dialogs
{
    public partial class InvalidCredentialsDialog : Frame, IDisposable
    {
        #region Fields

        private Button xTryAgainBtn;
        private Entry xRefEntry;
        private Entry xFirstNameEntry;
        private Entry xLastNameEntry;
        private Button xGetUsernameReminderBtn;
        private Button xGetPasswordReminderBtn;
        private Grid xRootGrid;

        #endregion

        /// <summary>
        /// The color resources must be added before the styles, because the style setters read them
        /// from Resources as they are built.
        /// </summary>
        private void InitializeComponent()
        {
            SetValue(DialogLayout.RelativeWidthRequestProperty, 0.94);
            SetValue(DialogLayout.RelativeHeightRequestProperty, 0.6);
            SetValue(DialogLayout.CloseOnBackgroundTappedProperty, true);
            
            SetValue(BackgroundProperty, new SolidColorBrush(Color.FromHex("#fff3fd")));
            SetValue(CornerRadiusProperty, 20f);

            #region Resources

            Resources.Add("fgLabelColor", new Color(0.054901961237192154, 0.3843137323856354, 0.8784313797950745, 1));
            Resources.Add("fgButtonColor", new Color(0.054901961237192154, 0.3843137323856354, 0.8784313797950745, 1));
            // Common Converters
            Resources.Add("InvertBooleanConverter", new InvertBooleanConverter());

            #region Styles

                // Shared Forgot UserName And Password / Get Details Style
                var dafInvalidCredentialsDialogLabelStyleSetter1 = 
                    new Setter {Property = Label.TextColorProperty, Value = Resources["fgLabelColor"]};

                var dafInvalidCredentialsDialogLabelStyle = new Style(typeof(Label))
                {
                    Setters = {dafInvalidCredentialsDialogLabelStyleSetter1}
                };

                Resources.Add("DafInvalidCredentialsLabelStyle", dafInvalidCredentialsDialogLabelStyle);

                var dafGetDetailsDialogLabelStyleSetter1 =
                    new Setter { Property = Label.TextColorProperty, Value = Resources["fgLabelColor"] };
                
                var dafGetDetailsDialogLabelStyleSetter2 =
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.None};
                var dafGetDetailsDialogLabelStyle = new Style(typeof(ScaledLabel))
                {
                    Setters = { dafGetDetailsDialogLabelStyleSetter1, dafGetDetailsDialogLabelStyleSetter2 }
                };
            
                Resources.Add("DafGetUserDetailsLabelStyle", dafGetDetailsDialogLabelStyle);
            
            #endregion

            #endregion
            
            // Invalid Credentials, Forgot UserName / Password Stack
            var xInvalidCredentialsStack = new StackLayout();
            xInvalidCredentialsStack.Spacing = 0;

            // Message 1
            var xInvalidCredentialsLabel1 = new ScaledLabel();
            xInvalidCredentialsLabel1.SetValue(Label.MarginProperty, new Thickness(0,0,0,24));
            xInvalidCredentialsLabel1.Style = (Style)Resources["DafInvalidCredentialsLabelStyle"];
            xInvalidCredentialsLabel1.NamedFontSize = NamedSize.Medium;
            xInvalidCredentialsLabel1.FontSizeFactor = 1.05;
            xInvalidCredentialsLabel1.Text = Translate("InvalidCredentialsMessage1Label");
            // ReSharper disable Xaml.RedundantResource
            xInvalidCredentialsLabel1.SetBinding(VisualElement.IsVisibleProperty, new Binding()
                {Converter = (InvertBooleanConverter)Resources["InvertBooleanConverter"], Path = "IsForgotLoginDetailsRequest"});
            // ReSharper restore Xaml.RedundantResource
            xInvalidCredentialsStack.Children.Add(xInvalidCredentialsLabel1);
            
            // Message 2
            var xInvalidCredentialsLabel2 = new ScaledLabel();
            xInvalidCredentialsLabel2.SetValue(Label.MarginProperty, new Thickness(0, 0, 0, 24));
            xInvalidCredentialsLabel2.Style = (Style)Resources["DafInvalidCredentialsLabelStyle"];
            xInvalidCredentialsLabel2.NamedFontSize = NamedSize.Medium;
            xInvalidCredentialsLabel2.FontSizeFactor = 1.05;
            xInvalidCredentialsLabel2.Text = Translate("InvalidCredentialsMessage2Label");
            // ReSharper disable Xaml.RedundantResource
            xInvalidCredentialsLabel2.SetBinding(VisualElement.IsVisibleProperty,
                new Binding() {Converter = (InvertBooleanConverter)Resources["InvertBooleanConverter"], Path = "IsForgotLoginDetailsRequest"});
            // ReSharper restore Xaml.RedundantResource
            xInvalidCredentialsStack.Children.Add(xInvalidCredentialsLabel2);
            
            // Message 3
            var xInvalidCredentialsLabel3 = new ScaledLabel();
            xInvalidCredentialsLabel3.SetValue(Label.MarginProperty, new Thickness(0, 0, 0, 24));
            xInvalidCredentialsLabel3.Style = (Style)Resources["DafInvalidCredentialsLabelStyle"];
            xInvalidCredentialsLabel3.NamedFontSize = NamedSize.Medium;
            xInvalidCredentialsLabel3.FontSizeFactor = 1.05;
            xInvalidCredentialsLabel3.Text = Translate("ForgotLoginDetailsMessageLabel");
            xInvalidCredentialsLabel3.SetBinding(VisualElement.IsVisibleProperty, new Binding(){Path = "IsForgotLoginDetailsRequest"});
            xInvalidCredentialsStack.Children.Add(xInvalidCredentialsLabel3);

            // Try Again Button & Request Login Credentials
            xTryAgainBtn = new Button();
            xTryAgainBtn.SetValue(Button.MarginProperty, new Thickness(0,0,0,32));
            xTryAgainBtn.SetDynamicResource(VisualElement.StyleProperty, "DafLaunchButtonStyle");
            xTryAgainBtn.TextColor = (Color)Resources["fgButtonColor"];
            xTryAgainBtn.HorizontalOptions = LayoutOptions.Center;
            xTryAgainBtn.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium");
            xTryAgainBtn.FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold");
            xTryAgainBtn.TextTransform = TextTransform.None;
            xTryAgainBtn.Text = Translate("TryAgainBtn");
            xTryAgainBtn.SetBinding(Button.CommandProperty, new Binding() {Path = "TryAgainCommand"});
            // ReSharper disable Xaml.RedundantResource
            xTryAgainBtn.SetBinding(VisualElement.IsVisibleProperty, 
                new Binding() {Converter = (InvertBooleanConverter)Resources["InvertBooleanConverter"], Path = "IsForgotLoginDetailsRequest"});
            // ReSharper restore Xaml.RedundantResource
            xInvalidCredentialsStack.Children.Add(xTryAgainBtn);

            // Get User Details Stack
            var xGetUserDetailsContainer = new StackLayout();
            xGetUserDetailsContainer.Spacing = 0;
            xGetUserDetailsContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding() { Path = "ShowEntryControls" });
            #region Details Message Stack

                // Message
                var xGetUserDetailsMessageLabel = new ScaledLabel();
                xGetUserDetailsMessageLabel.SetValue(Label.MarginProperty, new Thickness(0, 0, 0, 24));
                xGetUserDetailsMessageLabel.Style = (Style)Resources["DafGetUserDetailsLabelStyle"];
                xGetUserDetailsMessageLabel.NamedFontSize = NamedSize.Medium;
                xGetUserDetailsMessageLabel.FontSizeFactor = 0.95;
                xGetUserDetailsMessageLabel.Text = Translate("GetUserDetailsIntroLabel");

                xGetUserDetailsContainer.Children.Add(xGetUserDetailsMessageLabel);
                
            #endregion

            #region Reference Number Entry

                // Reference Message
                var xRefMessage = new ScaledLabel();
                xRefMessage.SetValue(Label.MarginProperty, new Thickness(0, 0, 0, 0));
                xRefMessage.Style = (Style)Resources["DafGetUserDetailsLabelStyle"];
                xRefMessage.NamedFontSize = NamedSize.Medium;
                xRefMessage.FontSizeFactor = 1.05;
                xRefMessage.Text = Translate("ReferenceNumberLabel");

                // Ref Entry Control
                xRefEntry = new Entry { AutomationId = nameof(xRefEntry) };
                xRefEntry.SetValue(Entry.MarginProperty, new Thickness(0, 0, 0, 12));
                xRefEntry.SetValue(VisualElement.VisualProperty, new VisualTypeConverter().ConvertFromInvariantString("Material"));
                xRefEntry.SetValue(Entry.CharacterSpacingProperty, 15d);
                xRefEntry.SetValue(InputView.MaxLengthProperty, 7);
                xRefEntry.SetValue(InputView.TextTransformProperty, TextTransform.Uppercase);
                xRefEntry.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
                xRefEntry.TextColor = (Color)Resources["fgLabelColor"];
                xRefEntry.PlaceholderColor = (Color)Resources["fgLabelColor"];
                xRefEntry.Placeholder = Translate("BookingReferencePlaceholder");
                xRefEntry.SetValue(Entry.FontAttributesProperty, (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"));
                xRefEntry.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Large");
                xRefEntry.SetBinding(Entry.TextProperty, new Binding() { Mode = BindingMode.TwoWay, Path = "ReferenceNumber" });
                // ReSharper disable Xaml.RedundantResource
                xRefEntry.SetBinding(VisualElement.IsEnabledProperty, 
                    new Binding() { Converter = (InvertBooleanConverter)Resources["InvertBooleanConverter"], Path = "IsBusy" });
                // ReSharper restore Xaml.RedundantResource
                xRefEntry.Behaviors.Add(new AcceptedCharactersValidationBehavior());

                xGetUserDetailsContainer.Children.Add(xRefMessage);
                xGetUserDetailsContainer.Children.Add(xRefEntry);
                
            #endregion

            #region First Name Entry

                // First Name Message
                var xFirstNameMessage = new ScaledLabel();
                xFirstNameMessage.SetValue(Label.MarginProperty, new Thickness(0, 0, 0, 0));
                xFirstNameMessage.Style = (Style)Resources["DafGetUserDetailsLabelStyle"];
                xFirstNameMessage.NamedFontSize = NamedSize.Medium;
                xFirstNameMessage.FontSizeFactor = 1.05;
                xFirstNameMessage.Text = Translate("FirstNameLabel");

                // First Name Entry Control
                xFirstNameEntry = new Entry { AutomationId = nameof(xFirstNameEntry) };
                xFirstNameEntry.SetValue(Entry.MarginProperty, new Thickness(0, 0, 0, 12));
                xFirstNameEntry.SetValue(VisualElement.VisualProperty, new VisualTypeConverter().ConvertFromInvariantString("Material"));
                xFirstNameEntry.SetValue(Entry.CharacterSpacingProperty, 2d);
                xFirstNameEntry.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
                xFirstNameEntry.TextColor = (Color)Resources["fgLabelColor"];
                xFirstNameEntry.PlaceholderColor = (Color)Resources["fgLabelColor"];
                xFirstNameEntry.SetValue(KeyboardStyle.KeyboardFlagsProperty, "CapitalizeSentence");
                xFirstNameEntry.Placeholder = Translate("FirstNamePlaceholder");
                xFirstNameEntry.SetValue(Entry.FontAttributesProperty, (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"));
                xFirstNameEntry.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Large");
                xFirstNameEntry.SetBinding(Entry.TextProperty, new Binding() { Mode = BindingMode.TwoWay, Path = "FirstName" });
                // ReSharper disable Xaml.RedundantResource
                xFirstNameEntry.SetBinding(VisualElement.IsEnabledProperty, 
                    new Binding() { Converter = (InvertBooleanConverter)Resources["InvertBooleanConverter"], Path = "IsBusy" });
                // ReSharper restore Xaml.RedundantResource
                    
                xGetUserDetailsContainer.Children.Add(xFirstNameMessage);
                xGetUserDetailsContainer.Children.Add(xFirstNameEntry);
                
            #endregion

            #region Last Name Entry

                // Last Name Message
                var xLastNameMessage = new ScaledLabel();
                xLastNameMessage.SetValue(Label.MarginProperty, new Thickness(0, 0, 0, 0));
                xLastNameMessage.Style = (Style)Resources["DafGetUserDetailsLabelStyle"];
                xLastNameMessage.NamedFontSize = NamedSize.Medium;
                xLastNameMessage.FontSizeFactor = 1.05;
                xLastNameMessage.Text = Translate("LastNameLabel");
                
                // Last Name Entry Control
                xLastNameEntry = new Entry { AutomationId = nameof(xLastNameEntry) };
                xLastNameEntry.SetValue(Entry.MarginProperty, new Thickness(0, 0, 0, 24));
                xLastNameEntry.SetValue(VisualElement.VisualProperty, new VisualTypeConverter().ConvertFromInvariantString("Material"));
                xLastNameEntry.SetValue(Entry.CharacterSpacingProperty, 2d);
                xLastNameEntry.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
                xLastNameEntry.TextColor = (Color)Resources["fgLabelColor"];
                xLastNameEntry.PlaceholderColor = (Color)Resources["fgLabelColor"];
                xLastNameEntry.SetValue(KeyboardStyle.KeyboardFlagsProperty, "CapitalizeSentence");
                xLastNameEntry.Placeholder = Translate("LastNamePlaceholder");
                xLastNameEntry.SetValue(Entry.FontAttributesProperty, (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"));
                xLastNameEntry.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Large");
                xLastNameEntry.SetBinding(Entry.TextProperty, new Binding() { Mode = BindingMode.TwoWay, Path = "LastName" });
                // ReSharper disable Xaml.RedundantResource
                xLastNameEntry.SetBinding(VisualElement.IsEnabledProperty, 
                    new Binding() { Converter = (InvertBooleanConverter)Resources["InvertBooleanConverter"], Path = "IsBusy" });
                // ReSharper restore Xaml.RedundantResource

                xGetUserDetailsContainer.Children.Add(xLastNameMessage);
                xGetUserDetailsContainer.Children.Add(xLastNameEntry);
                
            #endregion
            
            // Get details Button
            xGetUsernameReminderBtn = new Button();
            xGetUsernameReminderBtn.SetValue(Button.MarginProperty, new Thickness(0, 0, 0, 16));
            xGetUsernameReminderBtn.SetDynamicResource(VisualElement.StyleProperty, "DafLaunchButtonStyle");
            xGetUsernameReminderBtn.TextColor = (Color)Resources["fgButtonColor"];
            xGetUsernameReminderBtn.HorizontalOptions = LayoutOptions.Center;
            xGetUsernameReminderBtn.FontSize = (double) new FontSizeConverter().ConvertFromInvariantString("Medium");
            xGetUsernameReminderBtn.FontAttributes = (FontAttributes) new FontAttributesConverter().ConvertFromInvariantString("Bold");
            xGetUsernameReminderBtn.TextTransform = TextTransform.None;
            xGetUsernameReminderBtn.Text = Translate("GetUsernameReminderBtn");
            xGetUsernameReminderBtn.SetBinding(Button.CommandProperty, new Binding() { Path = "GetUsernameReminderCommand" });
            
            // Forgot Login Button
            xGetPasswordReminderBtn = new Button();
            xGetPasswordReminderBtn.SetValue(Button.MarginProperty, new Thickness(0, 0, 0, 0));
            xGetPasswordReminderBtn.SetDynamicResource(VisualElement.StyleProperty, "DafLaunchButtonStyle");
            xGetPasswordReminderBtn.TextColor = (Color)Resources["fgButtonColor"];
            xGetPasswordReminderBtn.HorizontalOptions = LayoutOptions.Center;
            xGetPasswordReminderBtn.FontSize = (double) new FontSizeConverter().ConvertFromInvariantString("Medium");
            xGetPasswordReminderBtn.FontAttributes = (FontAttributes) new FontAttributesConverter().ConvertFromInvariantString("Bold");
            xGetPasswordReminderBtn.TextTransform = TextTransform.None;
            xGetPasswordReminderBtn.Text = Translate("GetResetPasswordEmailBtn");
            xGetPasswordReminderBtn.SetBinding(Button.CommandProperty, new Binding() { Path = "GetResetPasswordEmailCommand" });

            // Add details container and buttons to stack
            xInvalidCredentialsStack.Children.Add(xGetUserDetailsContainer);
            xInvalidCredentialsStack.Children.Add(xGetUsernameReminderBtn);
            xInvalidCredentialsStack.Children.Add(xGetPasswordReminderBtn);

            // Page Contents
            xRootGrid = new Grid();
            xRootGrid.Children.Add(xInvalidCredentialsStack);

            // Busy Indicator
            var xRedirectBusyIndicator = new ActivityIndicator();
            xRedirectBusyIndicator.HorizontalOptions = LayoutOptions.Center;
            xRedirectBusyIndicator.VerticalOptions = LayoutOptions.Center;
            xRedirectBusyIndicator.WidthRequest = 100;
            xRedirectBusyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(){Path = "IsBusy"});
            xRedirectBusyIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding(){Path = "IsBusy"});
            var busyIndicatorScale = new OnPlatform<double>();
            busyIndicatorScale.Platforms.Add(new On {Platform = new[] {"Android"}, Value = "1"});
            busyIndicatorScale.Platforms.Add(new On {Platform = new[] {"iOS"}, Value = "2"});
            xRedirectBusyIndicator.SetValue(VisualElement.ScaleProperty, (double)busyIndicatorScale);
            xRootGrid.Children.Add(xRedirectBusyIndicator);

            var xContentScrollView = new ScrollView();
            xContentScrollView.Content = xRootGrid;
            Content = xContentScrollView;
        }

        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
