/*
 * Unit tests of domain types that need no database. They cover Phone normalization and validation,
 * the open-and-close lifecycle of Attendance, and WorkContext recording a domain event when its
 * work point changes.
 */
using Biometric.Mobile.Core.Events;
using Biometric.Mobile.Core.Models;
using Biometric.Mobile.Core.ValueObjects;
using Xunit;

namespace Biometric.Mobile.Tests.Core;

public class DomainTests
{
    /// <summary>
    /// Formatting characters are dropped and a leading 8 becomes 7, so 89123456789 gives
    /// +79123456789.
    /// </summary>
    [Theory]
    [InlineData("+7 (912) 345-67-89", "+79123456789")]
    [InlineData("89123456789", "+79123456789")]
    public void Phone_keeps_digits_and_turns_leading_8_into_7(string input, string number) =>
        Assert.Equal(number, Phone.Create(input).Value.Number);

    /// <summary>
    /// Null, empty, seven digits, and eleven digits starting with 5 all fail.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData("+7 912 345")]
    [InlineData("59123456789")]
    public void Phone_fails_unless_eleven_digits_starting_with_7(string? input) =>
        Assert.True(Phone.Create(input).IsFailure);

    [Fact]
    public void Attendance_opens_now_and_closes_once()
    {
        // An empty terminal group id is refused.
        Assert.True(Attendance.Create(Guid.Empty, Guid.NewGuid(), Guid.NewGuid()).IsFailure);

        var attendance = Attendance.Create(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid()).Value;
        Assert.NotEqual(Guid.Empty, attendance.Id);
        Assert.Null(attendance.ClosedAt);
        // OpenedAt is set at creation; the one-minute bound allows for a slow run.
        Assert.True(DateTimeOffset.Now - attendance.OpenedAt < TimeSpan.FromMinutes(1));

        Assert.True(attendance.Close().IsSuccess);
        Assert.NotNull(attendance.ClosedAt);
        // Closing an already closed shift fails.
        Assert.True(attendance.Close().IsFailure);
    }

    [Fact]
    public void WorkContext_records_a_change_and_refuses_null()
    {
        var context = new WorkContext();
        // A null point fails and records no event.
        Assert.True(context.ChangeWorkPoint(null).IsFailure);
        Assert.Empty(context.DomainEvents);

        var workPoint = TestData.WorkPoint();
        Assert.True(context.ChangeWorkPoint(workPoint).IsSuccess);
        // Exactly one CurrentWorkPointChanged event, carrying the new point.
        Assert.Equal(workPoint, Assert.IsType<CurrentWorkPointChanged>(Assert.Single(context.DomainEvents)).WorkPoint);

        context.ClearDomainEvents();
        Assert.Empty(context.DomainEvents);
    }
}
