/*
 * Wraps a Stateless state machine built by StateMachineDefinition.Create. Each completed
 * transition sends its destination state through MessageProcessingService as a
 * ValueChangedMessage<AppState>, and SetTrigger fires triggers on it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Obrinex.ApoIdent.StateMachine;
using Stateless;
using System;

namespace Obrinex.ApoIdent.Services
{
    public partial class StateMachineService : ObservableObject
    {
        private readonly MessageProcessingService messageProcessingService;

        /// <summary>
        /// The transition handler is attached in the constructor to this first instance only; a
        /// machine assigned later sends no messages.
        /// </summary>
        [ObservableProperty]
        private StateMachine<AppState, AppTrigger> stateMachine = StateMachineDefinition.Create();

        // Konstruktor, in dem Messenger übergeben wird

        public StateMachineService(MessageProcessingService service)
        {
            // The transition handler registered next sends its messages through this service.
            this.messageProcessingService = service;

            // Event, das bei jedem Zustandswechsel ausgelöst wird
            this.StateMachine.OnTransitionCompleted(t =>
                messageProcessingService.SendMessage(t.Destination));
        }

        public void SetTrigger(AppTrigger appTrigger)
        {
            // Any exception from Fire, for example a trigger not permitted in the current state,
            // is swallowed, so the caller gets no sign of the failure.
            try
            {

                StateMachine.Fire(appTrigger);
            }
            catch (Exception) { }
        }
    }
}
