// Stand-in for the game's Assembly-CSharp (the game can't be had here): CGameManager, GameInstance and InputManager.
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class CGameManager : CSingleton<CGameManager>
{
    public bool m_DisableController;
    public bool m_OpenPackShowNewCard;

    /// <summary>Shows the loading screen for a frame, then loads the scene and reports its progress until it is done.</summary>
    public IEnumerator LoadLobbySceneAsync(string sceneName)
    {
        LoadingScreen.SetPercentDone(0);
        yield return null;
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName);
        while (!asyncLoad.isDone)
        {
            LoadingScreen.SetPercentDone((int)(asyncLoad.progress / 0.9f * 100));
            yield return null;
        }
        LoadingScreen.SetPercentDone(100);
    }
}

public class GameInstance : CSingleton<GameInstance>
{
    /// <summary>The game hears the coins given to the player.</summary>
    public override void Awake()
    {
        base.Awake();
        CEventManager.AddListener<CEventPlayer_AddCoin>(OnAddCoin);
    }

    public void OnAddCoin(CEventPlayer_AddCoin evt) => CPlayerData.m_CoinAmountDouble += evt.m_CoinValue;

    public static float GetCurrencyConversionRate() => 1f;

    public static string GetPriceString(float price, bool useDashAsZero = false, bool useCurrencySymbol = true, bool useCentSymbol = false, string decimalString = "F2")
    {
        if (useDashAsZero && price == 0f)
            return "-";
        return (useCurrencySymbol ? "$" : "") + price.ToString(decimalString);
    }
}

public class InputManager : CSingleton<InputManager>
{
    public bool m_IsControllerActive;
    public Gamepad m_CurrentGamepad;
}
