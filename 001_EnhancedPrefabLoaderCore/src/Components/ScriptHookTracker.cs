/*
 * Keeps the script hook service's registry in step with this component: it is registered while
 * enabled and unregistered when disabled or destroyed.
 */
using EnhancedPrefabLoader.API.Behaviors;
using EnhancedPrefabLoader.Core.Services;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Components;

internal class ScriptHookTracker : MonoBehaviour
{
    private void OnEnable()
    {
        EplRuntimeData.Services.ScriptHookService.Register(this);
    }

    private void OnDisable()
    {
        EplRuntimeData.Services.ScriptHookService.Unregister(this);
    }
}
