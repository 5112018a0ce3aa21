namespace Obratia.Ico.Properties {
    
    
    // The window state is kept by name (MainWindowStateName), so no setting has a WPF type: the
    // settings base reflects over every setting's type.
    internal sealed partial class Settings {
        
        public global::System.Windows.WindowState MainWindowState {
            get {
                return ((global::System.Windows.WindowState)(global::System.Enum.Parse(typeof(global::System.Windows.WindowState), this.MainWindowStateName)));
            }
            set {
                this.MainWindowStateName = value.ToString();
            }
        }
    }
}
