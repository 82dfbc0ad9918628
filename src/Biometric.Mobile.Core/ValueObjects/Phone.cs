using CSharpFunctionalExtensions;

namespace Biometric.Mobile.Core.ValueObjects;

/// <summary>
/// A Russian mobile number kept as "+7" and ten digits.
/// </summary>
public class Phone
{
    public string Number { get; }

    private Phone(string number) => Number = number;

    /// <summary>
    /// Keeps only the digits and turns a leading 8 into 7, so "8 (912) 345-67-89" gives
    /// "+79123456789". Fails unless 11 digits starting with 7 remain.
    /// </summary>
    public static Result<Phone> Create(string? value)
    {
        if (string.IsNullOrEmpty(value))
            return Result.Failure<Phone>("Телефон не указан");

        var digits = new string(value.Where(char.IsAsciiDigit).ToArray());
        if (digits.StartsWith('8'))
            digits = "7" + digits[1..];

        if (digits.Length != 11 || !digits.StartsWith('7'))
            return Result.Failure<Phone>("Телефон должен содержать 11 цифр и начинаться с +7");

        return new Phone("+" + digits);
    }

    public override string ToString() => Number;
}
