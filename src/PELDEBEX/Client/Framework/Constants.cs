namespace PELDEBEX.Client.Framework
{
    /// <summary>
    /// log module and its events
    /// </summary>
    public static class ModuleLog
    {
        public const string Log = "Log.Modules.ctrlLog";
        public const string LogUpdatedConnectStatus = "Log.EventKeys.UpdatedConnectStatus";
    }

    /// <summary>
    /// login module events
    /// </summary>
    public static class ModuleLogin
    {
        public const string ConnectForm_UpdateCache = "Login.EventKeys.ConnectForm_UpdateCache";
    }

    /// <summary>
    /// action keys
    /// </summary>
    public static class ActionConstant
    {
        public const string ShowNavBarItem = "Main.Shell.SupportedKeys.ShowNavBarItem";
        public const string Request = "Request";
    }

    /// <summary>
    /// module ids
    /// </summary>
    public static class ModuleConstant
    {
        public const string Shell = "Main.Shell.Modules.frmMain";
        public const string ENTITY_BUSINESS = "Main.BusinessPanel.Modules.ctrlBusinessPanel";
        public const string Main = "Background.Modules.BackgroundManager";
    }

    /// <summary>
    /// event keys of the standard modules
    /// </summary>
    public static class StandardModule
    {
        public const string ITEM_UPDATED = "ItemUpdated";
    }

    /// <summary>
    /// functions that are authorised per item type
    /// </summary>
    public static class StandardFunction
    {
        public const string COPY = "COPY";
    }
}
