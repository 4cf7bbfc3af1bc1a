/*
 * Connects to the Phone Overhaul plugin through reflection, so custom apps can be registered
 * without a compile-time reference. The lazily created singleton finds the plugin through
 * BepInEx's Chainloader, then the AppSpec type, the static Registry object and its Register
 * method, and stops with a logged error at the first missing piece. IsLoaded is true only when
 * every lookup succeeded. RegisterApp checks it, builds an AppSpec by setting its fields by name
 * and passes it to Register. The lookup runs once, on first use of Instance, and its outcome is
 * kept.
 */
using BepInEx.Bootstrap;

using HarmonyLib;

using System;
using System.Reflection;

namespace EnhancedPrefabLoader.Core.ExternalBridges;

internal class PhoneOverhaulBridge
{
    private static PhoneOverhaulBridge instance;

    public static PhoneOverhaulBridge Instance => instance ?? (instance = new PhoneOverhaulBridge());

    /// <summary>
    /// True only after the constructor reaches its end; any earlier return leaves it false and the
    /// reflection fields partly unset.
    /// </summary>
    public bool IsLoaded { get; private set; }

    private const string phoneOverhaulGUID = "munch.PhoneOverhaul";

    private readonly MethodInfo registerMethod;
    private readonly Type       appSpecType;
    private readonly object     registryInstanceObject;

    private PhoneOverhaulBridge()
    {
        if (!Chainloader.PluginInfos.TryGetValue(phoneOverhaulGUID, out var pluginInfo))
        {
            ModLogger.Error(
                "Phone Overhaul not found. Custom shops will not be created and custom items will go to the base game shop");
            return;
        }

        // The plugin's types are read from the assembly of its loaded plugin instance.
        var phoneOverhaulAssembly = pluginInfo.Instance.GetType().Assembly;

        appSpecType = phoneOverhaulAssembly.GetType("PhoneOverhaul.API.AppSpec");
        if (appSpecType == null)
        {
            ModLogger.Error("Unable to find required class 'AppSpec'");
            return;
        }

        var apiClassType = phoneOverhaulAssembly.GetType("PhoneOverhaul.API.PhoneOverhaulAPI");
        if (apiClassType == null)
        {
            ModLogger.Error("Unable to find required class 'PhoneOverhaulAPI'.");
            return;
        }

        var registryProperty = AccessTools.Property(apiClassType, "Registry");
        if (registryProperty == null)
        {
            ModLogger.Error("Unable to find required property 'Registry'");
            return;
        }

        // Registry is read as a static property, hence the null target.
        registryInstanceObject = registryProperty.GetValue(null);
        if (registryInstanceObject == null)
        {
            ModLogger.Error("PhoneOverhaul Registry instance is null.");
            return;
        }

        // Register is looked up on the registry object's runtime type rather than the property's
        // declared type.
        registerMethod = AccessTools.Method(registryInstanceObject.GetType(), "Register");
        if (registerMethod == null)
        {
            ModLogger.Error("Unable to find required method 'Register'");
            return;
        }

        IsLoaded = true;
    }

    public void RegisterApp(string appId, string displayName, string icon, string innerBackground,
                            string outerBackground, Action onClick)
    {
        if (!IsLoaded)
        {
            ModLogger.Error("Required dependency mod Phone Overhaul is not install or there was an error in loading " +
                            "it.");
            return;
        }

        try
        {
            // Any failure here, such as a field name AccessTools cannot find, is raised inside the
            // try and logged with the app id instead of propagating.
            object appSpecInstance = Activator.CreateInstance(appSpecType);

            AccessTools.Field(appSpecType, "AppId").SetValue(appSpecInstance, appId);
            AccessTools.Field(appSpecType, "DisplayName").SetValue(appSpecInstance, displayName);
            AccessTools.Field(appSpecType, "Icon").SetValue(appSpecInstance, icon);
            AccessTools.Field(appSpecType, "InnerBackground").SetValue(appSpecInstance, innerBackground);
            AccessTools.Field(appSpecType, "OuterBackground").SetValue(appSpecInstance, outerBackground);
            AccessTools.Field(appSpecType, "OnClick").SetValue(appSpecInstance, onClick); // This is how you pass in lambda for an Action method

            registerMethod?.Invoke(registryInstanceObject, new[] { appSpecInstance });
        }
        catch (Exception e)
        {
            ModLogger.Error($"Failed to create new phone app {appId}: {e}");
        }
    }
}
