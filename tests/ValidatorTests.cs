/*
 * Calls the TextMeshPro digit and phone validators directly, with text and caret passed by ref.
 * The tests check that an accepted character is returned and written in, and that a refused one
 * returns 0 and leaves the text unchanged.
 */
using TMPro;
using Xunit;

public class ValidatorTests
{
    [Fact]
    public void DigitFieldAppendsDigitsAndRefusesOthers()
    {
        string text = "12";
        int pos = 0;
        Assert.Equal('3', new TMP_DigitValidator().Validate(ref text, ref pos, '3'));
        Assert.Equal(("123", 1), (text, pos));
        Assert.Equal((char)0, new TMP_DigitValidator().Validate(ref text, ref pos, 'a'));
        Assert.Equal("123", text);
    }

    [Fact]
    public void PhoneFieldInsertsPunctuationAndRefusesLetters()
    {
        string text = "(12";
        int pos = 0;
        Assert.Equal('3', new TMP_PhoneNumberValidator().Validate(ref text, ref pos, '3'));
        // The phone validator adds the closing parenthesis and a space, and moves the caret to 6.
        Assert.Equal(("(123) ", 6), (text, pos));
        Assert.Equal((char)0, new TMP_PhoneNumberValidator().Validate(ref text, ref pos, 'x'));
        Assert.Equal("(123) ", text);
    }
}
