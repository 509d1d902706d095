/*
 * Two TMP input validators, called once per typed character with the current text and caret. Each
 * returns the accepted character, or (char)0 to reject it, and writes the new text and caret back
 * through the ref parameters. The digit validator appends digits only. The phone validator builds
 * a (###) ###-#### string and inserts the punctuation as digits arrive.
 */
using UnityEngine;


namespace TMPro
{
    [System.Serializable]
    public class TMP_DigitValidator : TMP_InputValidator
    {
        // Custom text input validation function
        public override char Validate(ref string text, ref int pos, char ch)
        {

            // Only the ASCII digits 0–9 pass; every other character is rejected unchanged.
            if (ch >= '0' && ch <= '9')
            {
                text += ch;
                pos += 1;
                return ch;
            }

            return (char)0;
        }
    }


    // Example of an Input Validator that only allows (###) ###-#### format.
    [System.Serializable]
    public class TMP_PhoneNumberValidator : TMP_InputValidator
    {
        public override char Validate(ref string text, ref int pos, char ch)
        {
            Debug.Log("Trying to validate...");
            if (ch < '0' || ch > '9')
                return (char)0;

            // i runs from 0 up to the current length c, and only the case where i == c appends, so
            // pos ends as that last case sets it. Trace: "" plus 5 gives "(5" with pos 2; "(55"
            // plus 5 gives "(555) " with pos 6; an 8-character text plus a digit gains the digit
            // and "-", with pos 10.
            for (int i = 0, c = text.Length; i < c + 1; i++)
            {
                switch (i)
                {
                    case 0:
                        if (i == c)
                            text = "(" + ch;
                        pos = 2;
                        break;
                    // Cases 1, 4, 5 and 9 handle lengths the normal sequence skips; 4, 5 and 9 add
                    // the missing ") ", space or "-" before the digit.
                    case 1:
                        if (i == c)
                            text += ch;
                        pos = 2;
                        break;
                    case 2:
                        if (i == c)
                            text += ch;
                        pos = 3;
                        break;
                    case 3:
                        if (i == c)
                            text += ch + ") ";
                        pos = 6;
                        break;
                    case 4:
                        if (i == c)
                            text += ") " + ch;
                        pos = 7;
                        break;
                    case 5:
                        if (i == c)
                            text += " " + ch;
                        pos = 7;
                        break;
                    case 6:
                        if (i == c)
                            text += ch;
                        pos = 7;
                        break;
                    case 7:
                        if (i == c)
                            text += ch;
                        pos = 8;
                        break;
                    case 8:
                        if (i == c)
                            text += ch + "-";
                        pos = 10;
                        break;
                    case 9:
                        if (i == c)
                            text += "-" + ch;
                        pos = 11;
                        break;
                    case 10:
                        if (i == c)
                            text += ch;
                        pos = 11;
                        break;
                    case 11:
                        if (i == c)
                            text += ch;
                        pos = 12;
                        break;
                    case 12:
                        if (i == c)
                            text += ch;
                        pos = 13;
                        break;
                    case 13:
                        if (i == c)
                            text += ch;
                        pos = 14;
                        break;
                }
            }
            // At 14 or more characters no case matches, so text and pos stay unchanged, but ch is
            // still returned.
            return ch;
        }
    }
}
