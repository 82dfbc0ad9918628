/*
 * Models a shift record that changes only through its own methods, because every setter is
 * protected. Create checks the three ids, then stamps a new Id and the open time; Close stamps the
 * close time exactly once; ChangeSendingStatus records whether the terminal has taken the record.
 */
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.Core.Models;

/// <summary>
/// One shift of an employee at a terminal group: opened, then closed.
/// </summary>
public class Attendance
{
    public Guid Id { get; protected set; }
    public Guid TerminalGroupId { get; protected set; }
    public Guid EmployeeId { get; protected set; }
    public Guid RoleId { get; protected set; }
    public DateTimeOffset OpenedAt { get; protected set; }
    public DateTimeOffset? ClosedAt { get; protected set; }
    public bool IsSentToTerminal { get; protected set; }

    /// <summary>
    /// Protected, so outside code gets an instance only through Create and its id checks.
    /// </summary>
    protected Attendance(Guid terminalGroupId, Guid employeeId, Guid roleId)
    {
        Id = Guid.NewGuid();
        TerminalGroupId = terminalGroupId;
        EmployeeId = employeeId;
        RoleId = roleId;
        // Local clock with its offset, not UTC.
        OpenedAt = DateTimeOffset.Now;
    }

    /// <summary>
    /// Opens a shift now under a new Id.
    /// </summary>
    public static Result<Attendance> Create(Guid terminalGroupId, Guid employeeId, Guid roleId)
    {
        // One empty id is enough to fail the call, and nothing is created.
        if (terminalGroupId == Guid.Empty || employeeId == Guid.Empty || roleId == Guid.Empty)
            return Result.Failure<Attendance>("Attendance ids must not be empty");

        return new Attendance(terminalGroupId, employeeId, roleId);
    }

    public Result Close()
    {
        // A second Close fails and keeps the first ClosedAt.
        if (ClosedAt is not null)
            return Result.Failure("Смена уже закрыта");

        ClosedAt = DateTimeOffset.Now;
        return Result.Success();
    }

    /// <summary>
    /// No check here: the flag is set either way, so a record can be marked unsent again.
    /// </summary>
    public void ChangeSendingStatus(bool isSentToTerminal) => IsSentToTerminal = isSentToTerminal;

    public override string ToString() =>
        $"Attendance {Id}: group {TerminalGroupId}, employee {EmployeeId}, opened {OpenedAt}, closed {ClosedAt}, sent {IsSentToTerminal}";
}
