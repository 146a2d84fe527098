/*
 * Acts as a failures preprocessor for Revit transactions: it deletes every warning and tries to
 * resolve chosen errors, namely join failures by detaching the elements, and inaccurate area lines
 * and overlapping curves by resolving them. Errors outside these cases are left untouched. Any
 * resolution or deletion sets a flag. That flag picks the result, so Revit goes on with the commit
 * after this handler has changed the failures. Exceptions are logged, not rethrown. A failure
 * inside one message's handling or in the outer loop therefore never aborts the transaction from
 * here.
 */
using Autodesk.Revit.DB;

namespace FENLARIA.DL.Helpers
{
    public class SupressWarningsHelper : IFailuresPreprocessor
    {
        //Implementazione della Sottoscrizione agli errori di avviso visualizzati da Revit
        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
        {
            // Becomes true after the first successful delete or resolve and never goes back to
            // false.
            bool appSupressedWarning = false;

            try
            {
                var messages = failuresAccessor.GetFailureMessages();

                foreach (var message in messages)
                {
                    var severity = message.GetSeverity();
                    var description = message.GetDescriptionText();
                    var failureId = message.GetFailureDefinitionId();

                    // Only Warning and Error severities are handled; any other severity falls
                    // through with no action.
                    if (severity == FailureSeverity.Warning)
                    {
                        // Tentativo di cancellazione dell'avviso

                        failuresAccessor.DeleteWarning(message);
                        appSupressedWarning = true;
                    }
                    else if (severity == FailureSeverity.Error)
                    {
                        // Fallisci-JoinElements-Gli elementi non possono essere uniti
                        if (failureIdSet.Contains(failureId))
                        {
                            // Imposto la strategia del messaggio (Disgiungi e continua)
                            try
                            {
                                // Detaching is attempted only when the message offers that
                                // resolution and the accessor permits it; otherwise the message
                                // leaves this branch unresolved.
                                if (message.HasResolutionOfType(FailureResolutionType.DetachElements) && failuresAccessor.IsFailureResolutionPermitted(message, FailureResolutionType.DetachElements))
                                {
                                    message.SetCurrentResolutionType(FailureResolutionType.DetachElements);
                                    failuresAccessor.ResolveFailure(message);
                                    // The continue that follows skips the later id checks for this
                                    // message, since it is already resolved.
                                    appSupressedWarning = true;

                                    //Approva l'elemento nel processo di raccolta di eventuali ulteriori messaggi
                                    continue;
                                }
                            }
                            catch (Exception ex)
                            {
                                // After logging, the message still reaches the later id checks,
                                // though they test other ids.
                                SL.LogSrv.Instance.Error($"Errore messaggio failure appartenente al failureIdSet : {ex}");
                            }
                        }

                        // Errore di checkout ».Eliminazione/distruzione originale non riuscita durante la modifica. InaccurateAreaLine
                        if (failureId == BuiltInFailures.InaccurateFailures.InaccurateAreaLine)
                        {
                            try
                            {
                                // No resolution type is set here, so the message's current one is
                                // used.
                                failuresAccessor.ResolveFailure(message);
                                appSupressedWarning = true;
                                continue;
                            }
                            catch (Exception ex)
                            {
                                SL.LogSrv.Instance.Error($"Errore messaggio failure appartenente a InaccurateAreaLine: {ex}");
                                // Skips the overlap check even when resolving failed, leaving the
                                // message unresolved.
                                continue;
                            }
                        }

                        // Errore di checkout durante il salvataggio dell’elemento ». Eliminazione/distruzione originale non riuscita durante la modifica. CurvesOverlap
                        if (failureId == BuiltInFailures.OverlapFailures.CurvesOverlap ||
                            failureId == BuiltInFailures.OverlapFailures.AreaBoundaryLinesOverlap)
                        {
                            try
                            {
                                // The last check in the loop, so no continue is needed.
                                failuresAccessor.ResolveFailure(message);
                                appSupressedWarning = true;
                            }
                            catch (Exception ex)
                            {
                                SL.LogSrv.Instance.Error($"Errore messaggio failure appartenente a CurvesOverlap: {ex}");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Gestione delicata di eventuali eccezioni
                SL.LogSrv.Instance.Error($"Errore durante la gestione degli avvisi: {ex}");
            }

            // Even one deleted warning selects ProceedWithCommit, including when unhandled errors
            // remain. With no change made, Continue leaves every failure to Revit's normal
            // handling.
            return appSupressedWarning
                ? FailureProcessingResult.ProceedWithCommit
                : FailureProcessingResult.Continue;
        }

        //special failure ids, for which we can try and detach the joined elements
        static readonly ISet<FailureDefinitionId> failureIdSet = new HashSet<FailureDefinitionId>
        {
            BuiltInFailures.JoinElementsFailures.CannotKeepJoined,
            BuiltInFailures.JoinElementsFailures.CannotJoinElements,
            BuiltInFailures.JoinElementsFailures.CannotJoinElementsError,
            BuiltInFailures.JoinElementsFailures.CannotJoinElementsMultiPlaneError,
            BuiltInFailures.JoinElementsFailures.CannotJoinElementsStructural,
            BuiltInFailures.JoinElementsFailures.CannotJoinElementsStructuralError,
            BuiltInFailures.JoinElementsFailures.CannotJoinElementsWarn
        };
    }
}
