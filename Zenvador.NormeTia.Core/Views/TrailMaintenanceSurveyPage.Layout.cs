/*
 * Builds the page in code: a full-size map, icon buttons, a location banner and a pannable tabbed
 * bottom sheet.
 */
using Zenvador.NormeTia.Core.CustomRenderer;
using Syncfusion.XForms.TabView;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using MapHostView = NormeTia.Core.Skia.Presentation.Views.MapHost.MapHost;

namespace Zenvador.NormeTia.Core.Views
{
    public partial class TrailMaintenanceSurveyPage : ContentPage
    {
        /// <summary>
        /// Created views are copied into page fields before Content is set.
        /// </summary>
        private void InitializeComponent()
        {
            var sheetColor = Color.FromRgb(47, 68, 62);
            var accentColor = Color.FromRgb(255, 194, 37);

            Image CreateIconButton(FontImageSource icon, string glyph, Color color, double yConstant, EventHandler tapped)
            {
                icon.SetDynamicResource(FontImageSource.FontFamilyProperty, "FontAwesomeSolid");
                icon.Glyph = glyph;
                icon.Size = 25;
                icon.Color = color;

                var button = new Image { Source = icon };
                RelativeLayout.SetXConstraint(button, Constraint.RelativeToParent(p => p.Width - 55));
                RelativeLayout.SetYConstraint(button, Constraint.RelativeToParent(p => p.Height * 0.2 + yConstant));

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += tapped;
                button.GestureRecognizers.Add(tap);
                return button;
            }

            var rootGrid = new Grid();
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var layout = new RelativeLayout { BackgroundColor = sheetColor };
            Grid.SetRow(layout, 0);

            // Map
            var mapHost = new MapHostView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            RelativeLayout.SetWidthConstraint(mapHost, Constraint.RelativeToParent(p => p.Width));
            RelativeLayout.SetHeightConstraint(mapHost, Constraint.RelativeToParent(p => p.Height));
            // The plain collection Add keeps the constraints set above; the IRelativeList overloads
            // of Add are ambiguous with one argument and would reset them.
            ((ICollection<View>)layout.Children).Add(mapHost);

            // Button column
            var buttonStack = new StackLayout
            {
                Spacing = 20,
                Padding = new Thickness(10, 10, 10, 10),
                BackgroundColor = Color.FromRgba(0, 0, 0, 64)
            };
            RelativeLayout.SetXConstraint(buttonStack, Constraint.RelativeToParent(p => p.Width - 55));
            RelativeLayout.SetYConstraint(buttonStack, Constraint.RelativeToParent(p => p.Height * 0.1));

            var locationIcon = new FontImageSource();
            var locationButton = CreateIconButton(locationIcon, "\uF14E", Color.Red, -55, OnLocationTapped);
            buttonStack.Children.Add(locationButton);

            var kmIcon = new FontImageSource();
            var kmButton = CreateIconButton(kmIcon, "\uF3C5", Color.White, -55, OnKmTapped);
            buttonStack.Children.Add(kmButton);

            var elevationIcon = new FontImageSource();
            var elevationButton = CreateIconButton(elevationIcon, "\uF1FE", Color.Black, 0, OnElevationTapped);
            buttonStack.Children.Add(elevationButton);

            var mapTypeButton = CreateIconButton(new FontImageSource(), "\uF279", Color.Black, 55, OnMapTypeTapped);
            buttonStack.Children.Add(mapTypeButton);

            var settingsButton = CreateIconButton(new FontImageSource(), "\uF013", Color.Black, 55, OnSettingsTapped);
            buttonStack.Children.Add(settingsButton);

            var legendIcon = new FontImageSource();
            var legendButton = CreateIconButton(legendIcon, "\uF05A", Color.Black, -55, OnShowMapLegend);
            buttonStack.Children.Add(legendButton);

            ((ICollection<View>)layout.Children).Add(buttonStack);

            // Location services banner
            var topSheetGrid = new Grid();
            RelativeLayout.SetYConstraint(topSheetGrid, Constraint.RelativeToParent(p => p.Y * 0.95));
            RelativeLayout.SetWidthConstraint(topSheetGrid, Constraint.RelativeToParent(p => p.Width));
            RelativeLayout.SetHeightConstraint(topSheetGrid, Constraint.RelativeToParent(p => p.Height * 0.04));

            var bannerStack = new StackLayout
            {
                BackgroundColor = Color.Red,
                Orientation = StackOrientation.Horizontal
            };
            bannerStack.Children.Add(new Label
            {
                Padding = new Thickness(10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontAttributes = FontAttributes.Italic,
                TextColor = Color.Azure,
                Text = "Location Services Disabled"
            });

            var enableLabel = new Label
            {
                Padding = new Thickness(10, 0, 10, 0),
                HorizontalOptions = LayoutOptions.End,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                Text = "Enable Now"
            };
            var enableTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            enableTap.Tapped += OnTapGestureRecognizerTapped;
            enableLabel.GestureRecognizers.Add(enableTap);
            bannerStack.Children.Add(enableLabel);

            topSheetGrid.Children.Add(bannerStack);
            ((ICollection<View>)layout.Children).Add(topSheetGrid);

            // Bottom sheet
            var bottomSheetGrid = new Grid { BackgroundColor = sheetColor };
            RelativeLayout.SetYConstraint(bottomSheetGrid, Constraint.RelativeToParent(p => p.Height * 0.95));
            RelativeLayout.SetWidthConstraint(bottomSheetGrid, Constraint.RelativeToParent(p => p.Width));
            RelativeLayout.SetHeightConstraint(bottomSheetGrid, Constraint.RelativeToParent(p => p.Height));

            var pan = new PanGestureRecognizer();
            pan.PanUpdated += PanGestureRecognizer_PanUpdated;
            bottomSheetGrid.GestureRecognizers.Add(pan);

            var shadowBox = new CustomBoxView
            {
                CornerRadius = new CornerRadius(0),
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = sheetColor
            };
            shadowBox.SetValue(CustomBoxView.ShadowColorProperty, Color.Black);
            shadowBox.SetValue(CustomBoxView.ShadowOpacityProperty, 1f);
            shadowBox.SetValue(CustomBoxView.ShadowRadiusProperty, 8f);
            shadowBox.SetValue(CustomBoxView.OffsetXProperty, 0);
            shadowBox.SetValue(CustomBoxView.OffsetYProperty, 2);

            var shadowFrame = new CustomFrame
            {
                CornerRadius = 0f,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = sheetColor
            };

            var sheetBackground = new OnPlatform<View>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { "iOS" }, Value = shadowBox },
                    new On { Platform = new List<string> { "Android" }, Value = shadowFrame }
                }
            };
            bottomSheetGrid.Children.Add((View)sheetBackground);

            var sheetStack = new StackLayout
            {
                Spacing = 1,
                BackgroundColor = sheetColor,
                Margin = new Thickness(0, 5, 0, 0)
            };

            var handle = new BoxView
            {
                HeightRequest = 5,
                CornerRadius = new CornerRadius(2),
                WidthRequest = 50,
                BackgroundColor = accentColor,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(handle, 1);
            sheetStack.Children.Add(handle);

            var tabView = new SfTabView
            {
                VisibleHeaderCount = 2,
                BackgroundColor = sheetColor,
                SelectionIndicatorSettings = new SelectionIndicatorSettings { Color = accentColor },
                Resources = new ResourceDictionary
                {
                    { "TabItemFontColor", accentColor },
                    { "TabItemFontSize", 14d }
                }
            };

            // New request tab
            var requestGrid = new Grid();
            requestGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            requestGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            requestGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var headerGrid = new Grid { BackgroundColor = sheetColor };
            Grid.SetRow(headerGrid, 0);

            var trackStack = new StackLayout
            {
                Padding = new Thickness(10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = sheetColor
            };

            var trackNameLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = Color.White,
                BackgroundColor = sheetColor,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            trackNameLabel.SetBinding(Label.TextProperty, "TrackName");
            trackStack.Children.Add(trackNameLabel);

            var trackNamePrevLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = accentColor
            };
            trackNamePrevLabel.SetBinding(Label.TextProperty, "TrackNamePrev");
            trackStack.Children.Add(trackNamePrevLabel);

            var trackNameNextLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = accentColor
            };
            trackNameNextLabel.SetBinding(Label.TextProperty, "TrackNameNext");
            trackStack.Children.Add(trackNameNextLabel);

            headerGrid.Children.Add(trackStack);
            requestGrid.Children.Add(headerGrid);

            var separatorGrid = new Grid { BackgroundColor = accentColor };
            Grid.SetRow(separatorGrid, 1);
            requestGrid.Children.Add(separatorGrid);

            var requestScroll = new ScrollView();
            Grid.SetRow(requestScroll, 2);
            requestGrid.Children.Add(requestScroll);

            var newRequestTab = new SfTabItem
            {
                Title = "New Request",
                TitleFontSize = 14,
                SelectionColor = accentColor,
                TitleFontColor = Color.White,
                Content = requestGrid
            };
            tabView.Items.Add(newRequestTab);

            // Submitted tab
            var favoritesGrid = new Grid();
            var submittedTab = new SfTabItem
            {
                Title = "submitted",
                TitleFontSize = 14,
                SelectionColor = accentColor,
                TitleFontColor = Color.White,
                Content = favoritesGrid
            };
            tabView.Items.Add(submittedTab);

            sheetStack.Children.Add(tabView);
            bottomSheetGrid.Children.Add(sheetStack);
            ((ICollection<View>)layout.Children).Add(bottomSheetGrid);

            rootGrid.Children.Add(layout);

            map = mapHost;
            ShowLocationButton = locationButton;
            ShowLocationButtonFIS = locationIcon;
            ShowKmButton = kmButton;
            ShowKmButtonFIS = kmIcon;
            ShowElevationButton = elevationButton;
            ShowElevationButtonFIS = elevationIcon;
            ShowMapLegendButton = legendButton;
            ShowMapLegendButtonFIS = legendIcon;
            topSheet = topSheetGrid;
            bottomSheet = bottomSheetGrid;
            bottomsheetStack = sheetStack;
            FavoritesGrid = favoritesGrid;

            Content = rootGrid;
        }
    }
}
