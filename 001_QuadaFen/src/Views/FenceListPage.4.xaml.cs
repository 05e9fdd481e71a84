using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Button = Xamarin.Forms.Button;
using QuadaFen.ViewModels;
using System.Collections.Generic;
using QuadaFen.Models;
using System.Threading.Tasks;
using QuadaFen.Consts;
using QuadaFen.Controls;
using QuadaFen.Resources;
using Newtonsoft.Json;
using System.Linq;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FenceListPage : ContentPage
    {
        List<FenceList> fenceList;
        Department chooseDepartment;
        bool isFirst = true;
        ViewModels.Fence costy;//传递围栏信息
        int positon;//穿件当前选择的防伪围栏
        public FenceListPage()
        {
            InitializeComponent();

            costy = new ViewModels.Fence();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (ConstDefine.clients != null) //报修和完成返回列表页时刷新数据
            {
                // The page sits four parents below a ContainerPage; changing the navigation
                // nesting makes this cast throw.
                chooseDepartment = ((ContainerPage)Parent.Parent.Parent.Parent).chooseDepartment;
                // Database reads run off the UI thread; controls are touched only through
                // BeginInvokeOnMainThread or after this await returns.
                await Task.Factory.StartNew(LoadLocalData);
                OfflineRefreshVisible();
            }
            if (isFirst)
            {

                // Properties.Add throws on an existing key, so an old entry is removed before the
                // new one is added.
                if (Application.Current.Properties.ContainsKey(AppResources.fenceSite))
                {
                    Application.Current.Properties.Remove(AppResources.fenceSite);
                }
                // On the first appearance the stored fence site is reset to zero coordinates and
                // an empty site.
                costy.Xaxis = "0.0";
                costy.Yaxis = "0.0";
                costy.FenceSite = "";
                Application.Current.Properties.Add(AppResources.fenceSite, JsonConvert.SerializeObject(costy));
            }
            isFirst = false;
        }


        //加载本地数据库的数据
        void LoadLocalData()
        {
            List<Department> list = DBHelper.GetInstance().GetAllItems<Department>().ToList();
            if (list != null && list.Count() > 0)
            {
                // The last stored Department replaces the one taken from ContainerPage, so
                // chooseDepartment ends up null only when both are null.
                chooseDepartment = list[list.Count() - 1];
            }
            LocalDeviceFenceList(chooseDepartment);
        }

        void OfflineRefreshVisible()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The offline area is shown only when the user is not logged in and a department
                // is known.
                visibleArea.IsVisible = LoginStatus.status != (int)LoginStatus.Status.LOGGIN && chooseDepartment != null;
            });
        }

        void LocalDeviceFenceList(Department department)
        {
            if (department == null)
            {
                return;
            }
            List<FenceList> allFenceList = DBHelper.GetInstance().GetAllItems<FenceList>().ToList();
            if (allFenceList != null && allFenceList.Count > 0)
            {
                // Fences are matched by DepartmentId, and the list is replaced only when the table
                // has rows; with an empty table the previous fenceList stays bound.
                fenceList = allFenceList.FindAll(x => x.DepartmentId.Equals(department.Id));
                UpdateDeviceFenceList(true);
            }
        }

        void HeadlineTapped(FenceList selectFenceList)
        {
            LogUtils.Debug("HeadlineTapped");
            if (selectFenceList != null)
            {
                selectFenceList.IsUnfold = !selectFenceList.IsUnfold;
                UpdateDeviceFenceList(false);
            }
        }

        void ItemTapped(FenceList selectFenceList)
        {
            LogUtils.Debug("ItemTapped");
            if (selectFenceList != null)
            {
                int selectPosition;
                if (costy == null)
                {
                    costy = new ViewModels.Fence();
                }
                costy.FenceId = selectFenceList.FenceID;
                // Same remove-then-add pattern, because Properties.Add throws on an existing key.
                if (Application.Current.Properties.ContainsKey(AppResources.chooseFenceId))
                {
                    Application.Current.Properties.Remove(AppResources.chooseFenceId);
                }
                Application.Current.Properties.Add(AppResources.chooseFenceId, JsonConvert.SerializeObject(costy));

                foreach (var item in fenceList)
                {
                    // IndexOf returns the first equal entry, or -1 when selectFenceList is not in
                    // fenceList, in which case the indexer throws.
                    selectPosition = fenceList.IndexOf(selectFenceList);
                    // Only the tapped fence takes this branch; every other fence is reset below.
                    if (item == fenceList[selectPosition])
                    {
                        positon = selectPosition;
                        if (selectFenceList.ListEquipment == null || selectFenceList.ListEquipment.Count == 0) //设备列表为空，当前防伪围栏没有设备
                        {
                            // Navigation and alerts are marshalled to the main thread because this
                            // handler may run elsewhere.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await DisplayAlert(AppResources.remind, AppResources.no_device, AppResources.ok);
                            });
                        }
                        else //当前防伪围栏有设备
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Only the first device is opened; the whole fenceList goes with
                                // it to FenceItemShowPage.
                                var device = selectFenceList.ListEquipment.ElementAt(0);
                                Navigation.PushAsync(new FenceItemShowPage(device, fenceList));
                            });
                        }
                    }
                    else //当前所选没选中，则status置0
                    {
                        // Every fence except the tapped one gets status "0", and the stored
                        // fenceItem entry is dropped on each of those passes.
                        item.FenceStatus = "0";
                        Application.Current.Properties.Remove(AppResources.fenceItem);
                    }
                }
            }
        }
        void UpdateDeviceFenceList(bool moveToTop)
        {
            // ItemsSource is cleared first so that setting the same list object again rebinds the
            // rows, for example after IsUnfold is toggled in place.
            fenceList_View.ItemsSource = null;
            if (null != fenceList)
            {
                fenceList_View.ItemsSource = fenceList;
                if (moveToTop && fenceList.Count > 0)
                {
                    // Scrolling to the top only happens on a fresh load, so folding or unfolding a
                    // fence keeps the current scroll position.
                    fenceList_View.ScrollTo(fenceList[0], ScrollToPosition.Start, false);
                }
            }
        }

        //查找页面或应用的资源
        object GetResource(string key)
        {
            // Page resources take precedence; the application dictionary indexer throws
            // KeyNotFoundException when the key is in neither dictionary.
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        //围栏列表项模板
        DataTemplate CreateFenceItemTemplate()
        {
            // The factory runs once for each cell, so every row gets its own controls and gesture
            // recognizers.
            return new DataTemplate(() =>
            {
                //标题行
                var headlineTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The tap command is looked up on the nearest FenceListViewModel binding context
                // above the cell, not on the row item; the row item is passed as the parameter.
                headlineTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("HeadlineTapped", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(FenceListViewModel))));
                headlineTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var headlineBox = new BoxView();
                Grid.SetColumn(headlineBox, 0);
                // The background box spans all four columns so the whole header row is shaded.
                Grid.SetColumnSpan(headlineBox, 4);
                headlineBox.SetDynamicResource(VisualElement.BackgroundColorProperty, "EquipmentBoxViewColor");

                var fenceIdLabel = new Label
                {
                    Padding = new Thickness(10, 10, 0, 10),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 17
                };
                // Shows the id followed by " -", for example FenceID 12 gives "12 -", placed
                // before the name.
                fenceIdLabel.SetBinding(Label.TextProperty, new Binding("FenceID", stringFormat: "{0} -"));

                var fenceNameLabel = new Label
                {
                    Padding = new Thickness(0, 10, 0, 10),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 17
                };
                fenceNameLabel.SetBinding(Label.TextProperty, new Binding("FenceName"));

                var titleLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetColumn(titleLayout, 0);
                titleLayout.Children.Add(fenceIdLabel);
                titleLayout.Children.Add(fenceNameLabel);

                var headlineArrow = new Image
                {
                    Source = "global_rightarrow",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 10, 0),
                    IsVisible = false
                };
                Grid.SetColumn(headlineArrow, 3);

                var headlineGrid = new Grid
                {
                    StyleId = "HeadlineGrid",
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                Grid.SetRow(headlineGrid, 0);
                headlineGrid.GestureRecognizers.Add(headlineTap);
                headlineGrid.Children.Add(headlineBox);
                headlineGrid.Children.Add(titleLayout);
                headlineGrid.Children.Add(headlineArrow);

                //展开的详情
                var itemTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                itemTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("ItemTapped", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(FenceListViewModel))));
                itemTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var statusTitleLabel = new Label { FontSize = 12, Text = AppResources.FenceStatusColon };
                Grid.SetRow(statusTitleLabel, 0);
                Grid.SetColumn(statusTitleLabel, 0);

                var statusLabel = new Label { FontSize = 12 };
                Grid.SetRow(statusLabel, 0);
                Grid.SetColumn(statusLabel, 1);
                // Status and device count go through the shared isNullConverter, which must exist
                // in page or application resources.
                statusLabel.SetBinding(Label.TextProperty, new Binding("FenceStatus", converter: (IValueConverter)GetResource("isNullConverter")));

                var equipmentTitleLabel = new Label { FontSize = 12, Text = AppResources.NumberOfEquipmentColon };
                Grid.SetRow(equipmentTitleLabel, 1);
                Grid.SetColumn(equipmentTitleLabel, 0);

                var equipmentLabel = new Label { FontSize = 12 };
                Grid.SetRow(equipmentLabel, 1);
                Grid.SetColumn(equipmentLabel, 1);
                equipmentLabel.SetBinding(Label.TextProperty, new Binding("Numberofequipment", converter: (IValueConverter)GetResource("isNullConverter")));

                var itemArrow = new Image
                {
                    Source = "global_rightarrow",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(itemArrow, 0);
                Grid.SetColumn(itemArrow, 3);
                Grid.SetRowSpan(itemArrow, 2);

                var itemGrid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                Grid.SetRow(itemGrid, 0);
                itemGrid.GestureRecognizers.Add(itemTap);
                itemGrid.Children.Add(statusTitleLabel);
                itemGrid.Children.Add(statusLabel);
                itemGrid.Children.Add(equipmentTitleLabel);
                itemGrid.Children.Add(equipmentLabel);
                itemGrid.Children.Add(itemArrow);

                var detailGrid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(0, 0, 10, 10)
                };
                Grid.SetRow(detailGrid, 1);
                // Details are shown only while the row's IsUnfold is true, which HeadlineTapped
                // flips.
                detailGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnfold"));
                detailGrid.Children.Add(itemGrid);

                var contentGrid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };
                contentGrid.Children.Add(headlineGrid);
                contentGrid.Children.Add(detailGrid);

                var frame = new Frame
                {
                    Style = (Style)GetResource("FrameListItemOuter"),
                    Padding = 0,
                    Content = contentGrid
                };

                var outerLayout = new StackLayout { Style = (Style)GetResource("StackLayoutListItemOuter") };
                outerLayout.Children.Add(frame);

                return new ViewCell { View = outerLayout };
            });
        }
    }
}
