using System.Collections;
using UnityEngine;

namespace EnhancedPrefabLoader.API.Models;

/// <summary>
/// Runs the StreamingAsset loads as coroutines on one hidden object that survives scene changes,
/// so that a load never depends on the object that asked for it.
/// </summary>
internal class StreamingAssetRunner : MonoBehaviour
{
    private static StreamingAssetRunner instance;

    internal static void Run(IEnumerator routine)
    {
        if (!instance)
        {
            var host = new GameObject(nameof(StreamingAssetRunner));
            DontDestroyOnLoad(host);
            instance = host.AddComponent<StreamingAssetRunner>();
        }

        instance.StartCoroutine(routine);
    }
}
