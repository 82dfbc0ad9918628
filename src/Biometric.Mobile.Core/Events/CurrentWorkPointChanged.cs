/*
 * Event that WorkContext.ChangeWorkPoint records, carrying the newly chosen work point.
 */
using Biometric.Mobile.Core.Abstractions.Domain;
using Biometric.Mobile.Core.Models;

namespace Biometric.Mobile.Core.Events;

public record CurrentWorkPointChanged(WorkPoint WorkPoint) : IDomainEvent;
