/*
 * Exposes the CorporateService endpoint address as an application setting. If configuration
 * supplies no value, the built-in default URL is used.
 */
namespace Dalrodex.BankConnect.Communication.Properties {


    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerato" +
        "r", "16.4.0.0")]
    
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        /// <summary>
        /// One shared instance is created once and wrapped by Synchronized, so concurrent readers
        /// go through a thread-safe wrapper.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public Settings() {
        }
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// An application-scoped setting has no setter and cannot be changed at runtime; only the
        /// configuration file can override the default.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://bankconnectservices.dk/2019/04/04/services/CorporateService")]
        public string EndPoint {
            get {
                return ((string)(this["EndPoint"]));
            }
        }
    }
}
