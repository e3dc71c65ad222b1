/*
 * Limits a TMP input field on the same GameObject to characters that CUtils.isValidNameCharacter
 * accepts. For any other character the validator returns '\0', which makes the field drop it.
 */
using UnityEngine;
using TMPro;

public class NameValidator : MonoBehaviour
{
    void Awake()
    {
        TMP_InputField inputField = GetComponent<TMP_InputField>();
        if(inputField != null)
        {
            inputField.onValidateInput = ValidateInput;
        }
    }

    private static char ValidateInput(string text, int charIndex, char addedChar)
    {
        if(CUtils.isValidNameCharacter(addedChar))
        {
            return addedChar;
        }
        return '\0';
    }
}
