/*
 * Keeps a lock-guarded table of pending actions, each with the action name, caller and calling
 * function, under a new GUID key. Entries are removed one at a time by Id or by matching fields,
 * or in bulk by action name. SetPending can instead pass every entry with that name to the message
 * processing service. That sending happens after the lock is released, and sent entries stay in
 * the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrinex.ApoIdent.Services
{
   public class ActionManagement
   {
      private MessageProcessingService message_processing_service;

      private readonly Dictionary<string, PendingAction> actions;
      /// <summary>
      /// Every read and write of the actions dictionary happens inside a lock on this object.
      /// </summary>
      private readonly object gate;

      public ActionManagement(MessageProcessingService messageProcessingService)
      {
         message_processing_service = messageProcessingService;
         actions = [];
         gate = new object();
      }

      /// <summary>
      /// The GUID key lives only in the dictionary and is not copied into the stored
      /// PendingAction's Id.
      /// </summary>
      public void AddPendingAction(string waiting_for_action, string caller, string callerFunction)
      {
         Guid guid = Guid.NewGuid();
         lock (gate)
         {
            actions.Add(guid.ToString(), new() { Action = waiting_for_action, Caller = caller, CallerFunction = callerFunction });
         }
      }

      /// <summary>
      /// Removes one entry and returns true if something was removed.
      /// </summary>
      public bool DeletePending(PendingAction action)
      {
         ArgumentNullException.ThrowIfNull(action);

         lock (gate)
         {
            // A non-blank Id is treated as a dictionary key, with no field comparison.
            if (!string.IsNullOrWhiteSpace(action.Id))
            {
               return actions.Remove(action.Id);
            }

            // Since && binds tighter than ||, an entry matches if it is the same instance or if
            // all three fields are equal ordinally. Only the first match is removed.
            var match = actions.FirstOrDefault(kv =>
               ReferenceEquals(kv.Value, action) ||
               string.Equals(kv.Value.Action, action.Action, StringComparison.Ordinal) &&
               string.Equals(kv.Value.Caller, action.Caller, StringComparison.Ordinal) &&
               string.Equals(kv.Value.CallerFunction, action.CallerFunction, StringComparison.Ordinal));

            // FirstOrDefault gives a default pair with a null key when nothing matches.
            if (!string.IsNullOrEmpty(match.Key))
            {
               return actions.Remove(match.Key);
            }

            return false;
         }
      }

      /// <summary>
      /// Finds entries whose Action equals the given name, ignoring case, so "Save" matches "save".
      /// </summary>
      public void SetPending(string action, bool delete_only)
      {
         if (string.IsNullOrWhiteSpace(action))
            throw new ArgumentException("action must not be empty.", nameof(action));

         List<PendingAction> matchingActionsToAnnounce;

         lock (gate)
         {
            var matchingKeys = actions
               .Where(kv => string.Equals(kv.Value.Action, action, StringComparison.OrdinalIgnoreCase))
               .Select(kv => kv.Key)
               .ToList();

            // Matches are copied into a list so they can be sent after the lock is released.
            matchingActionsToAnnounce = matchingKeys
               .Select(k => actions[k])
               .ToList();

            // With delete_only the matches are removed and nothing is sent.
            if (delete_only)
            {
               foreach (string k in matchingKeys)
                  actions.Remove(k);

               return;
            }
         }

         foreach (PendingAction pa in matchingActionsToAnnounce)
         {
            message_processing_service.SendMessage(pa);
         }
      }
   }

   public class PendingAction
   {
      public string Action { get; set; }
      public string Caller { get; set; }
      public string CallerFunction { get; set; }
      public string Id { get; set; }
   }
}
