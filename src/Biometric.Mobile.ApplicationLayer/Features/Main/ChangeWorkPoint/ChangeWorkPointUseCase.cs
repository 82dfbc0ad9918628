/*
 * Switches the current work point to the one for a given terminal group id. It rejects an empty
 * id, loads the work point, and lets a new WorkContext validate the change. It then stores the
 * terminal group and network ids in preferences and publishes the domain events the context
 * raised. Any failure returns before preferences or events are touched.
 */
using Biometric.Mobile.Core.Abstractions.Domain;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Models;
using CSharpFunctionalExtensions;
using System;
using System.Threading.Tasks;

namespace Biometric.Mobile.ApplicationLayer.Features.Main.ChangeWorkPoint
{
    public class ChangeWorkPointUseCase
    {
        private readonly IPreferencesStorage _preferencesStorage;
        private readonly IWorkPointRepository _workPointRepository;
        private readonly IDomainEventDispatcher _eventDispatcher;

        public ChangeWorkPointUseCase(IPreferencesStorage preferencesStorage, IWorkPointRepository workPointRepository, IDomainEventDispatcher eventDispatcher)
        {
            _preferencesStorage = preferencesStorage;
            _workPointRepository = workPointRepository;
            _eventDispatcher = eventDispatcher;
        }

        public async Task<Result> ChangeCurrentWorkpointAsync(Guid terminalGroupId)
        {
            if (terminalGroupId == Guid.Empty)
            {
                return Result.Failure("terminalGroupId must be not empty");
            }

            var workPoint = await _workPointRepository.GetWorkPointTerminalGroupById(terminalGroupId);

            if (workPoint is null)
            {
                return Result.Failure<WorkPoint>("Workpoint not found");
            }

            // The context is created here only to validate this change and collect the events it
            // raises.
            var context = new WorkContext();
            var result = context.ChangeWorkPoint(workPoint);

            if(result.IsFailure)
            {
                return result;
            }

            // WorkPointSelectionHandler writes the same two keys, and
            // AttendanceUploadBackgroundService and LoadWorkPointDataUseCase read
            // CurrentTerminalGroupId.
            await _preferencesStorage.SetAsync("CurrentTerminalGroupId", workPoint.TerminalGroupId.ToString());
            await _preferencesStorage.SetAsync("CurrentNetworkId", workPoint.NetworkId.ToString());

            // Events are published after the preferences are saved, so handlers that read
            // preferences see the new ids. Clearing afterwards keeps the same events from being
            // published twice.
            _eventDispatcher.PublishRange(context.DomainEvents);
            context.ClearDomainEvents();

            return Result.Success();
        }
    }
}
