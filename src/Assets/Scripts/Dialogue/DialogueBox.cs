/*
 * Shows one of several serialized dialogue panels, picked by Location, inside a shared Popup. Each
 * panel gets localized text, the character's name, an optional font and a portrait for the
 * requested emotion. The button overload runs the full overload first and then turns the panel's
 * button on. Box clicks close the popup only when the popup's CloseBackdropOnClick flag is set,
 * while button clicks always close it. EnableCloseOnClick turns closing on and restarts the
 * advance dots on every panel.
 */
using System.Collections.Generic;
using JalraTra.Core.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents a generic dialogue box
/// </summary>
public class DialogueBox : JalraTra.Core.Common.Singleton<DialogueBox>
{
    /// <summary>
    /// Shared by every panel; OpenDialogue resets its backdrop and close-on-click flags on each
    /// call.
    /// </summary>
    public Popup Popup;

    /// <summary>
    /// FindDialogue returns the first entry whose Location matches, so a later entry with the same
    /// Location is only ever deactivated, never shown.
    /// </summary>
    [SerializeField]
    private List<Dialogue> _Dialogues;

    /// <summary>
    /// Searched by exact, case-sensitive Name in OpenDialogue; the first match wins.
    /// </summary>
    [SerializeField]
    public List<Character> _Characters;

    /// <summary>
    /// Keys for choosing a Dialogue entry; a value only works if some entry in _Dialogues carries
    /// it.
    /// </summary>
    public enum Location
    {
        Top,
        Bottom,
        Middle,
        Tutorial_Top,
        Tutorial_Bottom,
        Tutorial_Middle,
    }

    [System.Serializable]
    public class Dialogue
    {
        /// <summary>
        /// An entry whose Location is left unset in the inspector answers requests for Bottom.
        /// </summary>
        public Location Location = Location.Bottom;

        public GameObject Container;

        public TextMeshProUGUI Text;

        public GameObject ButtonContainer;

        public TextMeshProUGUI ButtonText;

        public Image Portrait;

        /// <summary>
        /// Shown only when the caller asks for an advance indicator.
        /// </summary>
        public DialogueDotEffect DialogueDotEffect;
        public TextMeshProUGUI NameText;
    }

    [System.Serializable]
    public class Character
    {
        [SerializeField]
        public string Name;

        public TMP_FontAsset Font;

        /// <summary>
        /// The portraits for this character
        /// </summary>
        public List<Portrait> Portraits = new List<Portrait>();

        /// <summary>
        /// The portrait of a character
        /// </summary>
        [System.Serializable]
        public class Portrait
        {
            /// <summary>
            /// Compared with string Equals, so the emotion must match exactly, including case.
            /// </summary>
            public string Emotion;

            public Sprite Sprite;
        }
    }

    /// <summary>
    /// Hides every panel, fills and shows the one for dialogueLocation, hides its button, sets the
    /// advance dots and popup flags, and opens the popup last so all content is in place first.
    /// </summary>
    public void OpenDialogue
    (
        string dialogueText,
        Location dialogueLocation,
        bool showBackdrop,
        bool closeOnClick,
        bool showAdvance,
        string characterName,
        string characterEmotion
    )
    {
        // If the popup is open, close it
        if (this.Popup.IsOpen)
        {
            // Closing first means OpenPopup below always starts from a closed popup.
            CloseDialogue();
        }

        // Find the dialogue text and portrait by location then set them
        for (int i = 0; i < _Dialogues.Count; ++i)
        {
            // Deactivating all panels leaves only the chosen location visible.
            _Dialogues[i].Container.SetActive(false);
        }

        Dialogue diag = FindDialogue(dialogueLocation);
        // dialogueText is a localization key, not display text.
        diag.Text.text = StringLocalization.Instance.GetString(dialogueText);
        diag.Container.SetActive(true);
        // The button overload turns this back on after this call returns.
        diag.ButtonContainer.SetActive(false);

        // Find the character
        Character character = _Characters.Find(x => x.Name.Equals(characterName));

        // If the character has a special font, set it here
        if (character.Font != null) 
        {
            // Without a character font, the text keeps whatever font an earlier call gave it.
            diag.Text.font = character.Font;
        }

        // Set their name
        diag.NameText.text = character.Name;

        // Grab the character sprite based on the emotion otherwise show the placeholder
        if (diag.Portrait != null)
        {
            Character.Portrait portrait =
                    character.Portraits.Find(x => x.Emotion.Equals(characterEmotion));

            // No matching emotion only writes a log line; the portrait keeps its previous sprite.
            if (portrait == null)
            {
                Logging.Log("DialogueBox.OpenDialogue(string, DialogueBox.Location, bool, bool, string, string): " +
                                "Could not find portrait for emotion [" + characterEmotion + "].");
            }
            else
            {
                diag.Portrait.sprite = portrait.Sprite;
            }
        }

        // Set the way it advances

        if (showAdvance)
        {
            // Restarts the dot cycle with all dots visible, so each new line starts from a full
            // row.
            diag.DialogueDotEffect.ResetLoop();
            diag.DialogueDotEffect.gameObject.SetActive(true);
        }
        else
        {
            diag.DialogueDotEffect.gameObject.SetActive(false);
        }


        // Set the backdrop and close status
        Popup.ShowBackdrop = showBackdrop;
        // HandleDialogueBoxClick reads this flag back to decide whether a click closes the box.
        Popup.CloseBackdropOnClick = closeOnClick;

        // Open the popup
        Popup.OpenPopup();
    }

    /// <summary>
    /// Always shows the backdrop and turns off close-on-click and the dots, so
    /// HandleDialogueButtonClick is the way this dialogue closes.
    /// </summary>
    public void OpenDialogue
    (
        string dialogueText,
        Location dialogueLocation,
        string buttonText,
        string characterName,
        string characterEmotion
    )
    {
        OpenDialogue(dialogueText, dialogueLocation, true, false, false, characterName, characterEmotion);

        // Set the text and show the button
        Dialogue diag = FindDialogue(dialogueLocation);
        // FindDialogue returns the same entry the inner call just filled.
        diag.ButtonContainer.SetActive(true);
        diag.ButtonText.text = buttonText;
    }

    public void CloseDialogue()
    {
        Popup.ClosePopup();
    }

    public void HandleDialogueBoxClick()
    {
        if (Popup.CloseBackdropOnClick)
        {
            CloseDialogue();
        }
    }

    public void HandleDialogueButtonClick()
    {
        CloseDialogue();
    }

    /// <summary>
    /// Restarts the dots on every panel, including hidden ones; ResetLoop only starts the coroutine
    /// on objects active in the hierarchy.
    /// </summary>
    public void EnableCloseOnClick()
    {
        Popup.EnableCloseBackdrop();

        for (int i = 0; i < _Dialogues.Count; ++i)
        {
            _Dialogues[i].DialogueDotEffect.ResetLoop();
            _Dialogues[i].DialogueDotEffect.gameObject.SetActive(true);
        }
    }

    private Dialogue FindDialogue(Location dialogueLocation)
    {
        // Returns null when no entry has this location.
        return _Dialogues.Find(x => x.Location == dialogueLocation);
    }
}
