/*
 * Shows one 3D letter model on a pickup, matching the letter LetterPickupManager reports while a
 * word is active. Awake builds a 26-slot table from the children of letterModelRoot, keyed by the
 * last character of each child's name. The other methods only toggle which entries are active, and
 * currentLetterId of -1 means no letter is shown.
 */
using UnityEngine;

public class LetterPickup : PickupBase, ILoadPresentMessages
{
    public Transform letterModelRoot;
    private GameObject[] letters;
    private int currentLetterId = -1;

    public override void Awake()
    {
        base.Awake();

        // There is one slot per letter from A to Z, indexed by CharToLetterIndex, so a child named
        // "Letter_b" lands in slot 1.
        letters = new GameObject[26];

        for (int i = 0; i < letterModelRoot.childCount; ++i)
        {
            GameObject go = letterModelRoot.GetChild(i).gameObject;
            char letter = char.ToUpper(go.name[go.name.Length - 1]);
            int index = CharToLetterIndex(letter);
            letters[index] = go;
            letters[index].SetActive(false);
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();

        if (SingletonMonoBehaviour<LetterPickupManager>.Instance.WordActive)
            SetLetter(SingletonMonoBehaviour<LetterPickupManager>.Instance.GetCurrentLetter());
        else
            DisableAllCharacters();
    }

    public override void RunValidation()
    {
        base.RunValidation();

        if (letterModelRoot == null)
            throw new ValidationException("LetterModelRoot is not set!", this.gameObject);

        // The table exists only after Awake has run, so the per-letter checks happen only in play
        // mode.
        if (Application.isPlaying && letters != null)
        {
            if (letters.Length != 26)
                throw new ValidationException("Expected 26 letters", this.gameObject);

            for (int i = 0; i < letters.Length; ++i)
            {
                if (letters[i] == null)
                    throw new ValidationException("Missing Letter: '" + (char)('A' + i) + "'", this.gameObject);
            }
        }
    }

    public void DisableAllCharacters()
    {
        currentLetterId = -1;
        for (int i = 0; i < letters.Length; i++)
            letters[i].SetActive(false);
    }

    public int CharToLetterIndex(char pChar)
    {
        // The mapping ignores case: 'a' and 'A' both give 0, and 'Z' gives 25.
        int index = char.ToUpper(pChar)-'A';
        return index;
    }

    public void SetLetter(char pChar)
    {
        int index = CharToLetterIndex(pChar);
        if (currentLetterId != -1)
            letters[currentLetterId].SetActive(false);
        letters[index].SetActive(true);
        currentLetterId = index;
    }

    public void OnWillPresentForLoad()
    {
        // Every letter is switched on during load presentation, and OnDidPresentForLoad then
        // leaves only currentLetterId active.
        for (int i = 0; i < letters.Length; i++)
            letters[i].SetActive(true);
    }

    public void OnDidPresentForLoad()
    {
        for (int i = 0; i < letters.Length; i++)
            letters[i].SetActive(i == currentLetterId);
    }
}
