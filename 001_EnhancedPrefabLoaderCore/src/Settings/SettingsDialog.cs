/*
 * Builds a reusable confirm and info dialog by cloning the game's keybind-change confirmation
 * screen under the settings screen. It then strips localization from the clone and rewires its
 * buttons and text. Build must run before ShowConfirm or ShowInfo; if Build could not resolve the
 * template, confirm button or message text, both show methods log and return. ShowConfirm stores a
 * callback that runs only when Confirm is pressed. ShowInfo clears the callback and hides the
 * cancel group. Both button handlers play a sound and hide the dialog.
 */
using System;
using I2.Loc;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Settings;

internal class SettingsDialog
{
	private GameObject dialogRoot;

	private Button confirmButton;

	private Button cancelButton;

	private GameObject cancelButtonGroup;

	private TextMeshProUGUI confirmLabel;

	private TextMeshProUGUI messageText;

	/// <summary>
	/// Holds the action for the dialog currently shown. Hide clears it, so it runs at most once.
	/// </summary>
	private Action onConfirm;

	internal void Build(SettingScreen settingsScreen)
	{
		GameObject keybindConfirmTemplate = settingsScreen.m_KeybindChangesConfirmScreen;
		if (!keybindConfirmTemplate)
		{
			ModLogger.Warning("Keybind confirm screen not found on SettingScreen; EPL settings dialogs are unavailable");
			return;
		}
		dialogRoot = UnityEngine.Object.Instantiate(keybindConfirmTemplate, settingsScreen.m_ScreenGrp.transform);
		dialogRoot.name = "EplSettingsDialog";
		dialogRoot.SetActive(false);
		// The clone's Localize components are removed so they cannot set the labels back to the
		// template's localized terms.
		Localize[] localizers = dialogRoot.GetComponentsInChildren<Localize>(includeInactive: true);
		for (int i = 0; i < localizers.Length; i++)
		{
			UnityEngine.Object.Destroy(localizers[i]);
		}
		Button[] buttons = dialogRoot.GetComponentsInChildren<Button>(includeInactive: true);
		// Buttons are matched by the inspector-assigned handlers they carried in the template, and
		// the first match for each role wins.
		foreach (Button button in buttons)
		{
			if (confirmButton == null && HasPersistentCall(button, "OnPressConfirmKeybindChange"))
			{
				confirmButton = button;
			}
			else if (cancelButton == null && HasPersistentCall(button, "OnPressCancelKeybindChange"))
			{
				cancelButton = button;
			}
		}
		// As a fallback, the first button becomes confirm and the first other button becomes
		// cancel. With only one button, cancel stays null.
		if (confirmButton == null)
		{
			confirmButton = buttons.FirstOrDefault();
		}
		if (cancelButton == null)
		{
			cancelButton = buttons.FirstOrDefault(b => b != confirmButton);
		}
		Transform confirmGroup = confirmButton ? confirmButton.transform.parent : null;
		Transform cancelGroup = cancelButton ? cancelButton.transform.parent : null;
		if (confirmButton)
		{
			// A new event replaces the persistent keybind handlers, so pressing the button runs
			// only this dialog's handler.
			confirmButton.onClick = new Button.ButtonClickedEvent();
			confirmButton.onClick.AddListener(OnConfirmPressed);
			confirmLabel = FindGroupLabel(confirmGroup);
			StripNonGraphicBehaviours(confirmLabel);
		}
		if (cancelButton)
		{
			cancelButton.onClick = new Button.ButtonClickedEvent();
			cancelButton.onClick.AddListener(OnCancelPressed);
			// The cancel button's whole parent group is what ShowConfirm shows and ShowInfo hides.
			cancelButtonGroup = cancelGroup ? cancelGroup.gameObject : null;
			TextMeshProUGUI cancelLabel = FindGroupLabel(cancelGroup);
			StripNonGraphicBehaviours(cancelLabel);
			SetText(cancelLabel, "Cancel");
		}
		// The message is the first active text that sits outside both button groups.
		messageText = dialogRoot.GetComponentsInChildren<TextMeshProUGUI>(includeInactive: true).FirstOrDefault(t =>
		{
			if (!t.gameObject.activeSelf)
			{
				return false;
			}
			return !(confirmGroup && t.transform.IsChildOf(confirmGroup)) && !(cancelGroup && t.transform.IsChildOf(cancelGroup));
		});
		if (messageText)
		{
			StripNonGraphicBehaviours(messageText);
			// Wrapping and overflow let long messages show in full instead of being cut off.
			messageText.enableWordWrapping = true;
			messageText.overflowMode = TextOverflowModes.Overflow;
		}
		// A missing cancel button alone does not block showing; CanShow requires only the root,
		// the confirm button and the message.
		if (!CanShow())
		{
			ModLogger.Warning("EPL settings dialog could not resolve its buttons or message text from the cloned confirm screen");
		}
	}

	internal void ShowConfirm(string message, Action confirmAction)
	{
		if (!CanShow())
		{
			ModLogger.Error("EPL settings dialog unavailable; cannot confirm action. Message was: " + message);
			return;
		}
		// Any pending callback from a dialog that is still open is replaced.
		onConfirm = confirmAction;
		SetText(messageText, message);
		SetText(confirmLabel, "Confirm");
		if (cancelButtonGroup)
		{
			cancelButtonGroup.SetActive(value: true);
		}
		dialogRoot.SetActive(value: true);
	}

	internal void ShowInfo(string message)
	{
		if (!CanShow())
		{
			ModLogger.Warning("EPL settings dialog unavailable; message was: " + message);
			return;
		}
		onConfirm = null;
		SetText(messageText, message);
		SetText(confirmLabel, "OK");
		if (cancelButtonGroup)
		{
			cancelButtonGroup.SetActive(value: false);
		}
		dialogRoot.SetActive(value: true);
	}

	internal void Hide()
	{
		onConfirm = null;
		if (dialogRoot)
		{
			dialogRoot.SetActive(value: false);
		}
	}

	private void OnConfirmPressed()
	{
		SoundManager.GenericConfirm();
		// The callback is copied because Hide clears it. Running it after Hide lets it open
		// another dialog without that dialog being hidden straight away.
		Action callback = onConfirm;
		Hide();
		callback?.Invoke();
	}

	private void OnCancelPressed()
	{
		SoundManager.GenericConfirm();
		Hide();
	}

	private bool CanShow()
	{
		if (dialogRoot && confirmButton)
		{
			// Unity's object-to-bool conversion is also false for destroyed objects, so a
			// destroyed clone counts as unavailable.
			return messageText;
		}
		return false;
	}

	private static TextMeshProUGUI FindGroupLabel(Transform buttonGroup)
	{
		if (buttonGroup)
		{
			return buttonGroup.GetComponentInChildren<TextMeshProUGUI>(includeInactive: true);
		}
		return null;
	}

	private static void StripNonGraphicBehaviours(TextMeshProUGUI label)
	{
		if (label)
		{
			MonoBehaviour[] components = label.GetComponents<MonoBehaviour>();
			for (int i = 0; i < components.Length; i++)
			{
				// This keeps TextMeshProUGUI itself, because it is a Graphic, and removes every
				// other script on the label. Destroy takes effect at the end of the frame.
				if (components[i] is not Graphic)
				{
					UnityEngine.Object.Destroy(components[i]);
				}
			}
		}
	}

	private static bool HasPersistentCall(Button button, string methodName)
	{
		// Only persistent, inspector-assigned listeners are counted; listeners added with
		// AddListener are not.
		for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
		{
			if (button.onClick.GetPersistentMethodName(i) == methodName)
			{
				return true;
			}
		}
		return false;
	}

	private static void SetText(TextMeshProUGUI tmp, string text)
	{
		if (tmp)
		{
			tmp.text = text;
		}
	}
}
