/*
 * Fills a topmost window with one customer's profile, loyalty figures, wallet balance, extended
 * details, custom fields and coupons, and lets the user switch between views. The constructor
 * loads the XAML and copies the CustomerInfo into labels and list properties. Each section sits in
 * its own try block, so a failure is logged and the later sections still load. The click handlers
 * pass a name fragment to ShowUiComponents, which walks the visual tree and shows or collapses
 * controls whose names carry that fragment.
 */
using Get.Plugins.BravaTec.DTOs;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Get.Plugins.BravaTec.WPF
{
    public partial class UserDetails : Window
    {
        public List<Field> ExtendedDetails { get; set; }

        public List<Field> CustomFields { get; set; }
        public List<Coupon> Coupons { get; set; }

        public UserDetails(CustomerInfo customerInfo, decimal bwBalance)
        {
            InitializeComponent();
            // With no owner and Topmost set, the window stays above other windows without being
            // tied to a parent window.
            Owner = null;
            Topmost = true;
            SetCustomerInfo(customerInfo, bwBalance);
        }

        private void SetCustomerInfo(CustomerInfo customerInfo, decimal bwBalance)
        {
            try
            {
                Lable_CI_BW_Balance.Content = string.Format("Blue wallet balance: {0}", bwBalance);
                // The ?. only guards a null LoyaltyDetails, which leaves the label empty. An empty
                // list makes First throw, which jumps to the catch and leaves every later label in
                // this block unset.
                Lable_CI_Cu_Slab_Val.Content = customerInfo.LoyaltyDetails?.First().CurrentSlab;
                Lable_CI_CU_Val.Content = customerInfo.CustomerId;
                Lable_CI_EM_Val.Content = customerInfo.EmailId;
                Lable_CI_Ext_Val.Content = customerInfo.ExternalId;
                Lable_CI_FN_Val.Content = customerInfo.CustomerFirstName;
                // Shows NaN when Gender is null or its text is empty.
                Lable_CI_G_Val.Content = customerInfo.Gender == null ? "NaN" : string.IsNullOrEmpty(customerInfo.Gender.ToString()) ? "NaN" : customerInfo.Gender.ToString();
                Lable_CI_LFT_Po_Val.Content = customerInfo.LoyaltyDetails?.First().LifetimePoints;
                Lable_CI_LFT_Pu_Val.Content = customerInfo.LoyaltyDetails?.First().LifetimePurchases;
                Lable_CI_LN_Val.Content = customerInfo.CustomerLastName;
                Lable_CI_Lo_Po_Val.Content = customerInfo.LoyaltyDetails?.First().LoyaltyPoints;
                Lable_CI_PH_Val.Content = customerInfo.ContactNumber;
                Lable_CI_REG_B_Val.Content = customerInfo.RegisteredBy;
                Lable_CI_REG_On_Val.Content = customerInfo.RegisteredOn;
                Lable_CI_REG_S_Val.Content = customerInfo.RegisteredStore;
                Lable_CI_So_Val.Content = customerInfo.Source;
                Lable_CI_Up_Val.Content = customerInfo.LastUpdatedDate;
            }
            catch (Exception ex)
            {
                // Logs the full exception text; the window still opens.
                PluginContext.Log.Error(string.Format("{0}", ex));
            }
            // Each list is assigned in its own try, so a null ExtendedDetails, CustomFields or
            // Coupons container throws and only skips that list.
            try
            {
                // DataContext is set before the property, so if the Field access throws, the view
                // is still bound to this window and ExtendedDetails stays null.
                N_OI_ED.DataContext = this;
                ExtendedDetails = customerInfo.ExtendedDetails.Field;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(string.Format("{0}", ex));
            }
            try
            {
                N_OI_CF.DataContext = this;
                CustomFields = customerInfo.CustomFields.Field;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(string.Format("{0}", ex));
            }
            try
            {
                DG_CH_CH.DataContext = this;
                Coupons = customerInfo.Coupons.Coupon;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(string.Format("{0}", ex));
            }
        }
        /// <summary>
        /// Close User Details window
        /// </summary>
        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Open customer info view, Other Views Details will be hide
        /// </summary>
        private void Button_CustomerInfo_Click(object sender, RoutedEventArgs e)
        {
            ShowUiComponents(this, "_CI_");
        }
        /// <summary>
        /// Open Additional Info view, Other Views Details will be hide
        /// </summary>
        private void Button_AdditionalInfo_Click(object sender, RoutedEventArgs e)
        {
            ShowUiComponents(this, "_AI_");
        }
        /// <summary>
        /// Open Other Info view, Other Views Details will be hide
        /// </summary>
        private void Button_OI_OtherInfo_Click(object sender, RoutedEventArgs e)
        {
            ShowUiComponents(this, "_OI_");
        }
        /// <summary>
        /// Open User Coupon History view, Other Views Details will be hide
        /// </summary>
        private void Button_CH_CouponHistory_Click(object sender, RoutedEventArgs e)
        {
            ShowUiComponents(this, "_CH_");
        }
        /// <summary>
        /// Show UI components based on requested type
        /// </summary>
        private void ShowUiComponents(UIElement element, string nameSymbol)
        {
            // Recursive walk: Labels, DataGrids and Buttons are handled and not descended into.
            // Any other child, such as a panel, is searched recursively at the bottom of the loop.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i) as UIElement;
                if (child != null)
                {
                    var elementUi = child as FrameworkElement;
                    if (elementUi != null)
                    {
                        if (elementUi is Label || elementUi is DataGrid || elementUi is Button)
                        {
                            // Buttons always stay visible. A Label or DataGrid is shown only if
                            // its Name contains the fragment, so one with an empty Name is
                            // collapsed. With _CH_, DG_CH_CH is shown while every Lable_CI_ label
                            // is collapsed.
                            if (elementUi.Name.Contains(nameSymbol) || elementUi is Button)
                            {
                                elementUi.Visibility = Visibility.Visible;
                            }
                            else if (elementUi is DataGrid || elementUi is Label)
                            {
                                elementUi.Visibility = Visibility.Collapsed;
                            }
                            // The button whose name contains the fragment, for example
                            // Button_CH_CouponHistory for _CH_, gets a light background and dark
                            // text; every other button is reset to a dark background with light
                            // text.
                            if (elementUi is Button && elementUi.Name.Contains(nameSymbol))
                            {
                                ((Button)elementUi).Background = new SolidColorBrush(Color.FromRgb(223, 227, 132));
                                ((Button)elementUi).Foreground = new SolidColorBrush(Color.FromRgb(32, 32, 32));
                            }
                            else if (elementUi is Button)
                            {
                                ((Button)elementUi).Background = new SolidColorBrush(Color.FromRgb(32, 32, 32));
                                ((Button)elementUi).Foreground = new SolidColorBrush(Color.FromRgb(241, 241, 241));
                            }
                            // Skips the recursive call below, so content inside these controls is
                            // left untouched.
                            continue;
                        }
                    }
                }
                if (child != null) ShowUiComponents(child, nameSymbol);
            }
        }
    }
}
