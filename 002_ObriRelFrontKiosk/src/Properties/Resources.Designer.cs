namespace ObriRel.Front.Kiosk.Properties {
    using System.ComponentModel;
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ObriRel.Front.Kiosk.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Active {
            get {
                return ResourceManager.GetString("Active", resourceCulture);
            }
        }
        
        internal static string AddtionalMenuButtonTitle {
            get {
                return ResourceManager.GetString("AddtionalMenuButtonTitle", resourceCulture);
            }
        }
        
        internal static string BackupFilesChooserPopupTitle {
            get {
                return ResourceManager.GetString("BackupFilesChooserPopupTitle", resourceCulture);
            }
        }
        
        internal static string BackupFolderNotExistAnySubFoldersError {
            get {
                return ResourceManager.GetString("BackupFolderNotExistAnySubFoldersError", resourceCulture);
            }
        }
        
        internal static string BackupMenuFolderDoesntContainsFiles {
            get {
                return ResourceManager.GetString("BackupMenuFolderDoesntContainsFiles", resourceCulture);
            }
        }
        
        internal static string BackupMenuSuccessfullCopy {
            get {
                return ResourceManager.GetString("BackupMenuSuccessfullCopy", resourceCulture);
            }
        }
        
        internal static string CannotAddPayment {
            get {
                return ResourceManager.GetString("CannotAddPayment", resourceCulture);
            }
        }
        
        internal static string ChangeState {
            get {
                return ResourceManager.GetString("ChangeState", resourceCulture);
            }
        }
        
        internal static string ChooseTerminals {
            get {
                return ResourceManager.GetString("ChooseTerminals", resourceCulture);
            }
        }
        
        internal static string ClosedCafeSession {
            get {
                return ResourceManager.GetString("ClosedCafeSession", resourceCulture);
            }
        }
        
        internal static string CommandSet {
            get {
                return ResourceManager.GetString("CommandSet", resourceCulture);
            }
        }
        
        internal static string DefaultPaymentLoadErrorMessage {
            get {
                return ResourceManager.GetString("DefaultPaymentLoadErrorMessage", resourceCulture);
            }
        }
        
        internal static string DisableBackupMenuSuccessfullMessage {
            get {
                return ResourceManager.GetString("DisableBackupMenuSuccessfullMessage", resourceCulture);
            }
        }
        
        internal static string Disabled {
            get {
                return ResourceManager.GetString("Disabled", resourceCulture);
            }
        }
        
        internal static string DisableWorkWithMenuBackupButton {
            get {
                return ResourceManager.GetString("DisableWorkWithMenuBackupButton", resourceCulture);
            }
        }
        
        internal static string ErrorInOrder {
            get {
                return ResourceManager.GetString("ErrorInOrder", resourceCulture);
            }
        }
        
        internal static string ErrorPaymentOrdersButtonCaption {
            get {
                return ResourceManager.GetString("ErrorPaymentOrdersButtonCaption", resourceCulture);
            }
        }
        
        internal static string Everyone {
            get {
                return ResourceManager.GetString("Everyone", resourceCulture);
            }
        }
        
        internal static string GiftFooterError {
            get {
                return ResourceManager.GetString("GiftFooterError", resourceCulture);
            }
        }
        
        internal static string MainButton {
            get {
                return ResourceManager.GetString("MainButton", resourceCulture);
            }
        }
        
        internal static string MainMenuButtonTitle {
            get {
                return ResourceManager.GetString("MainMenuButtonTitle", resourceCulture);
            }
        }
        
        internal static string MenuBackupFolderNotExist {
            get {
                return ResourceManager.GetString("MenuBackupFolderNotExist", resourceCulture);
            }
        }
        
        internal static string MessageCanRefund {
            get {
                return ResourceManager.GetString("MessageCanRefund", resourceCulture);
            }
        }
        
        internal static string MessageErrorOnRenewMenu {
            get {
                return ResourceManager.GetString("MessageErrorOnRenewMenu", resourceCulture);
            }
        }
        
        internal static string MessageErrorOnSST {
            get {
                return ResourceManager.GetString("MessageErrorOnSST", resourceCulture);
            }
        }
        
        internal static string NoOneOrdersWithPaymentErrorFound {
            get {
                return ResourceManager.GetString("NoOneOrdersWithPaymentErrorFound", resourceCulture);
            }
        }
        
        internal static string NoOrdersToRefund {
            get {
                return ResourceManager.GetString("NoOrdersToRefund", resourceCulture);
            }
        }
        
        internal static string Order {
            get {
                return ResourceManager.GetString("Order", resourceCulture);
            }
        }
        
        internal static string OrderLocatorNum {
            get {
                return ResourceManager.GetString("OrderLocatorNum", resourceCulture);
            }
        }
        
        internal static string OrderWithPaymentErrorPaymentError {
            get {
                return ResourceManager.GetString("OrderWithPaymentErrorPaymentError", resourceCulture);
            }
        }
        
        internal static string OrderWithPaymentErrorSuccessfullyPaid {
            get {
                return ResourceManager.GetString("OrderWithPaymentErrorSuccessfullyPaid", resourceCulture);
            }
        }
        
        internal static string PaymentTypeDeletingErrorMessage {
            get {
                return ResourceManager.GetString("PaymentTypeDeletingErrorMessage", resourceCulture);
            }
        }
        
        internal static string PluginShutdownServer {
            get {
                return ResourceManager.GetString("PluginShutdownServer", resourceCulture);
            }
        }
        
        internal static string PortReserved {
            get {
                return ResourceManager.GetString("PortReserved", resourceCulture);
            }
        }
        
        internal static string ProcessHungOrdersButtonName {
            get {
                return ResourceManager.GetString("ProcessHungOrdersButtonName", resourceCulture);
            }
        }
        
        internal static string ReAddPayment {
            get {
                return ResourceManager.GetString("ReAddPayment", resourceCulture);
            }
        }
        
        internal static string RebootPluginButtonName {
            get {
                return ResourceManager.GetString("RebootPluginButtonName", resourceCulture);
            }
        }
        
        internal static string RefundCode {
            get {
                return ResourceManager.GetString("RefundCode", resourceCulture);
            }
        }
        
        internal static string RefundDataNull {
            get {
                return ResourceManager.GetString("RefundDataNull", resourceCulture);
            }
        }
        
        internal static string RefundError {
            get {
                return ResourceManager.GetString("RefundError", resourceCulture);
            }
        }
        
        internal static string RefundErrorOnKiosk {
            get {
                return ResourceManager.GetString("RefundErrorOnKiosk", resourceCulture);
            }
        }
        
        internal static string RefundMessageSent {
            get {
                return ResourceManager.GetString("RefundMessageSent", resourceCulture);
            }
        }
        
        internal static string RenewSSTImagesButton {
            get {
                return ResourceManager.GetString("RenewSSTImagesButton", resourceCulture);
            }
        }
        
        internal static string RenewSSTMenuButton {
            get {
                return ResourceManager.GetString("RenewSSTMenuButton", resourceCulture);
            }
        }
        
        internal static string RenewSSTSettingsButton {
            get {
                return ResourceManager.GetString("RenewSSTSettingsButton", resourceCulture);
            }
        }
        
        internal static string RepeatRefundSSTButton {
            get {
                return ResourceManager.GetString("RepeatRefundSSTButton", resourceCulture);
            }
        }
        
        internal static string RepoenSSTShiftButton {
            get {
                return ResourceManager.GetString("RepoenSSTShiftButton", resourceCulture);
            }
        }
        
        internal static string RestartPlugin {
            get {
                return ResourceManager.GetString("RestartPlugin", resourceCulture);
            }
        }
        
        internal static string SelectBackupMenuButtonTitle {
            get {
                return ResourceManager.GetString("SelectBackupMenuButtonTitle", resourceCulture);
            }
        }
        
        internal static string SelectDateChoserPopupTitle {
            get {
                return ResourceManager.GetString("SelectDateChoserPopupTitle", resourceCulture);
            }
        }
        
        internal static string SelectOrder {
            get {
                return ResourceManager.GetString("SelectOrder", resourceCulture);
            }
        }
        
        internal static string ServiceMode {
            get {
                return ResourceManager.GetString("ServiceMode", resourceCulture);
            }
        }
        
        internal static string ServiceModeButton {
            get {
                return ResourceManager.GetString("ServiceModeButton", resourceCulture);
            }
        }
        
        internal static string SettingsChangedMesage {
            get {
                return ResourceManager.GetString("SettingsChangedMesage", resourceCulture);
            }
        }
    }
}
