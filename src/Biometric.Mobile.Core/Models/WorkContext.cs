using Biometric.Mobile.Core.Abstractions.Domain;
using Biometric.Mobile.Core.Events;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.Core.Models;

/// <summary>
/// Validates a change of the current work point and collects the domain events it raises.
/// </summary>
public class WorkContext
{
    private readonly List<IDomainEvent> _domainEvents = new();

    public WorkPoint? CurrentWorkPoint { get; private set; }

    public IReadOnlyCollection<IDomainEvent> DomainEvents => _domainEvents.AsReadOnly();

    public Result ChangeWorkPoint(WorkPoint? workPoint)
    {
        if (workPoint is null)
            return Result.Failure("Work point must not be null");

        CurrentWorkPoint = workPoint;
        _domainEvents.Add(new CurrentWorkPointChanged(workPoint));
        return Result.Success();
    }

    public void ClearDomainEvents() => _domainEvents.Clear();
}
