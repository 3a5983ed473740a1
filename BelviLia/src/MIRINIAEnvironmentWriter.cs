/*
 * Pushes the edited Environment to the connected MIRINIA. It reads the current values of
 * persistent items and of the items their rules reference, writes only the edited items that
 * differ, then reads each one back to check it. Failures and exceptions go to InteractionRequired
 * subscribers, and their answer, used as an index into the offered options, picks retry, undo or
 * ignore. Undo rewrites the values read before the write. NewOperationName announces each phase,
 * and ProgressMade is passed down to the reads and writes.
 */
using BelviLia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BelviLia
{
    /// <summary>
    /// Writes an edited environment to a connected MIRINIA, verifies it by reading back and lets the
    /// user retry, undo or ignore failures. Both Environment and Connection must be set before
    /// writing.
    /// </summary>
    public class MIRINIAEnvironmentWriter
    {
        /// <summary>
        /// Backing delegate for ProgressMade, handed straight to the read and write calls as their
        /// progress callback.
        /// </summary>
        private ProgressReportCallback progressMade;
        /// <summary>
        /// Receives progress update notifications while writing is in progress
        /// </summary>
        public event ProgressReportCallback ProgressMade
        {
            add
            {
                // Lock-free add: read the current list, build a combined list, and store it only
                // if the field still holds what was read; if another thread changed it in between,
                // CompareExchange returns the newer value and the loop rebuilds from that.
                ProgressReportCallback original = progressMade;
                ProgressReportCallback finalValue;
                do
                {
                    finalValue = original;
                    ProgressReportCallback toStore = (ProgressReportCallback)Delegate.Combine(finalValue, value);
                    original = Interlocked.CompareExchange(ref progressMade, toStore, finalValue);
                } while (original != finalValue);
            }
            remove
            {
                // Same compare-and-swap loop as add, but with Delegate.Remove, so a concurrent add
                // or remove is never lost.
                ProgressReportCallback original = progressMade;
                ProgressReportCallback finalValue;
                do
                {
                    finalValue = original;
                    ProgressReportCallback toStore = (ProgressReportCallback)Delegate.Remove(finalValue, value);
                    original = Interlocked.CompareExchange(ref progressMade, toStore, finalValue);
                } while (original != finalValue);
            }
        }
        /// <summary>
        /// Backing delegate for InteractionRequired; each call passes a title, a message, option
        /// labels and a number, and the returned int is treated as the chosen option's index.
        /// </summary>
        private InteractionRequestCallback interactionRequired;
        /// <summary>
        /// Gets notifications that human's are required to resolve errors when connecting
        /// </summary>
        public event InteractionRequestCallback InteractionRequired
        {
            add
            {
                // Same compare-and-swap pattern as ProgressMade's add.
                InteractionRequestCallback original = interactionRequired;
                InteractionRequestCallback finalValue;
                do
                {
                    finalValue = original;
                    InteractionRequestCallback toStore = (InteractionRequestCallback)Delegate.Combine(finalValue, value);
                    original = Interlocked.CompareExchange(ref interactionRequired, toStore, finalValue);
                } while (original != finalValue);
            }
            remove
            {
                // Same compare-and-swap pattern as ProgressMade's remove.
                InteractionRequestCallback original = interactionRequired;
                InteractionRequestCallback finalValue;
                do
                {
                    finalValue = original;
                    InteractionRequestCallback toStore = (InteractionRequestCallback)Delegate.Remove(finalValue, value);
                    original = Interlocked.CompareExchange(ref interactionRequired, toStore, finalValue);
                } while (original != finalValue);
            }
        }
        /// <summary>
        /// Backing delegate for NewOperationName, invoked with a phase name before each read,
        /// write, check or restore step.
        /// </summary>
        private StatusMessageCallback newOperationName;
        /// <summary>
        /// Gets notifications of new top-level operation names
        /// </summary>
        public event StatusMessageCallback NewOperationName
        {
            add
            {
                // Same compare-and-swap pattern as ProgressMade's add.
                StatusMessageCallback original = newOperationName;
                StatusMessageCallback finalValue;
                do
                {
                    finalValue = original;
                    StatusMessageCallback toStore = (StatusMessageCallback)Delegate.Combine(finalValue, value);
                    original = Interlocked.CompareExchange(ref newOperationName, toStore, finalValue);
                } while (original != finalValue);
            }
            remove
            {
                // Same compare-and-swap pattern as ProgressMade's remove.
                StatusMessageCallback original = newOperationName;
                StatusMessageCallback finalValue;
                do
                {
                    finalValue = original;
                    StatusMessageCallback toStore = (StatusMessageCallback)Delegate.Remove(finalValue, value);
                    original = Interlocked.CompareExchange(ref newOperationName, toStore, finalValue);
                } while (original != finalValue);
            }
        }
        /// <summary>
        /// Edited values to write; its ItemDef must match the version of Connection's ItemDef.
        /// </summary>
        public MIRINIAItemEnvironment Environment;
        public MIRINIAConnection Connection;

        private Dictionary<int, RuleVariableOverrider> ruleOverrides = new Dictionary<int, RuleVariableOverrider>();
        private delegate List<MIRINIAItem> RuleVariableOverrider(MIRINIAItemEnvironment env);
        /// <summary>
        /// Runs read, diff, write with readback, then optional undo, all on the calling thread; it
        /// can return early at the prompts and throws before any I/O on a version mismatch.
        /// </summary>
        public void WriteEnvironmentToMIRINIA()
        {
            MIRINIAItemDef def = this.Environment.ItemDef;
            Dictionary<string, bool> relevantItems = new Dictionary<string, bool>();
            // Versions are compared, but the message shows ReleaseName for both sides.
            if (def.Version != this.Connection.ItemDef.Version)
            {
                throw new MIRINIAConnectionException(String.Format("Can't write items of version {0} to MIRINIA version {1}", def.ReleaseName
                    , this.Connection.ItemDef.ReleaseName));
            }
            // Collects persistent items plus every item their rules reference, so the read brings
            // in whatever those rules need; the dictionary acts as a set, and duplicate names
            // collapse.
            foreach (MIRINIAItem item in def.GetAllItems())
            {
                if (item.Persistent)
                {
                    relevantItems[item.Name] = true;
                    foreach (string dependentItem in item.Rule.GetReferencedItems())
                    {
                        relevantItems[dependentItem] = true;
                    }
                }
            }
            newOperationName("Reading current MIRINIA data");
            // env is the MIRINIA's current state for those names; later the chosen writes are also
            // applied to it locally.
            MIRINIAItemEnvironment env = MIRINIAOp.ReadEnvironmentFromMIRINIA(relevantItems.Keys, this.Connection, progressMade);
            // realEnvironment keeps only persistent items from that read and serves as the
            // baseline for the diff and for undo.
            MIRINIAItemEnvironment realEnvironment = new MIRINIAItemEnvironment(def);
            foreach (MIRINIAItem item in env.GetAllItems())
            {
                if (item.Persistent)
                {
                    realEnvironment.PutItem(item.Copy());
                }
            }
            List<MIRINIAItem> writeList = new List<MIRINIAItem>();
            foreach (MIRINIAItem item in this.Environment.GetAllItems())
            {
                // Items marked NoWrite are never compared or written.
                if (item.NoWrite) continue;
                MIRINIAItem real = realEnvironment.GetItem(item.Name);
                // An item goes into writeList only when it differs from the baseline read from the
                // MIRINIA, so unchanged items cost no write.
                if (!item.Equals(real))
                {
                    writeList.Add(item);
                }
            }
            List<MIRINIAItem> goodWrite, dependentItems = new List<MIRINIAItem>();
            Exception writeException, readbackException;
            List<string> failedWrites;
            int continueOption;
            List<string> failedItems = new List<string>();
            // Builds goodWrite from writeList, leaving out any name in writeFilter; an answer of 1
            // repeats the pass, 0 returns with nothing written, anything else continues.
            do
            {
                goodWrite = new List<MIRINIAItem>();
                dependentItems = new List<MIRINIAItem>();
                continueOption = 0;
                Dictionary<string, bool> writeFilter = new Dictionary<string, bool>();
                foreach (MIRINIAItem item in writeList)
                {
                    if (!writeFilter.ContainsKey(item.Name)) {
                        goodWrite.Add(item);
                    }
                }
                if (dependentItems.Count > 0)
                {
                    failedItems = new List<string>();
                    foreach (MIRINIAItem item in dependentItems)
                    {

                    }
                    continueOption = interactionRequired("Insufficient security level",
                          "The security level on the D4A is not high enough to write the following "
                          + "items.  They will not be written successfully.\n" + string.Join("\n", failedItems.ToArray()),
                          new string[] { "&Cancel write attempt", "Check security level &again", "&Skip these items" }, 1);
                    if (continueOption == 0)
                    {
                        return;
                    }
                }
            } while (continueOption == 1);
            // Updates the local env copy only; the MIRINIA is written later by WriteWithReadback.
            env.PutItems(goodWrite, MIRINIAOp.NullProgressCallback);
            // Snapshot of the first write set; undo uses it even after retries narrow goodWrite to
            // the failed items.
            List<MIRINIAItem> fullWrite = new List<MIRINIAItem>(goodWrite);
            readbackException = null;
            failedWrites = new List<string>();
            writeException = null;
            List<string> remainingFailedWrites = new List<string>();
            bool retry;
            bool manualRevert;
            do
            {
                retry = false;
                manualRevert = false;
                // First pass: write goodWrite and collect names whose readback differs from what
                // was sent.
                WriteWithReadback(goodWrite, out writeException, out failedWrites);
                // Waits four seconds between the first pass and the second.
                Thread.Sleep(4000);
                List<MIRINIAItem> remainingWrite = new List<MIRINIAItem>();
                // If the first pass threw, failedWrites is whatever was collected before the
                // throw, often empty, so the second pass may write nothing.
                foreach (string name in failedWrites)
                {
                    // The edited item is taken from Environment, so a second-pass success means
                    // the readback equals the edited value.
                    MIRINIAItem transitem = this.Environment.GetItem(name);
                    remainingWrite.Add(transitem);
                }
                // Second pass rewrites only the first pass's failures; only its
                // remainingFailedWrites decide what is reported.
                WriteWithReadback(remainingWrite, out readbackException, out remainingFailedWrites);
                if (writeException != null || readbackException != null || remainingFailedWrites.Count > 0)
                {
                    // Defaults to the third option, ignore. Example: if the only remaining failure
                    // is eVvdAINVolts, failedItems stays empty, no prompt is shown, and the method
                    // returns with those writes kept.
                    int choice = 2;
                    string[] options = new string[]{"Try Writing These Items &Again",
                    "&Undo The Entire Write","&Ignore And Continue"};
                    if (readbackException != null || writeException != null)
                    {
                        choice = interactionRequired("Error while writing",
                                "An error was encounted while writing to the BMU.",
                                options, 0);
                    }
                    else
                        if (remainingFailedWrites.Count > 0)
                        {
                            failedItems = new List<string>();
                            foreach (string name in remainingFailedWrites)
                            {
                                // Names in these cases are left out of the failure report; any
                                // other name is listed for the user.
                                switch (name)
                                {
                                    case "eVsDelivery11HourMin":
                                        break;
                                    case "eVvdCodeVersion":
                                        break;
                                    case "eVvdAINVolts":
                                        break;
                                    case "eVvdVINVolts":
                                        break;
                                    case "eVdLastConsumptionDate":
                                        break;
                                    case "eVdTANK1FullDepth":
                                        break;
                                    case "eVdTANK2FullDepth":
                                        break;
                                    case "eVsNumberOfTanks":
                                        break;
                                    case "eVsTANK1Type":
                                        break;
                                    case "eVsTANK2Type":
                                        break;
                                    default:
                                        failedItems.Add(name);
                                        break;
                                }
                            }
                            if (failedItems.Count > 0)
                            {
                                choice = interactionRequired("Some items not written successfully",
                                    "The following items failed to write successfully.\n" + string.Join("\n", failedItems.ToArray()),
                                    options, 0);
                            }
                        }
                    if (choice == 0)
                    {
                        // After a clean run only the still-failing items are retried, with their
                        // edited values from Environment; after an exception goodWrite is left as
                        // it was and the whole set is sent again.
                        if (writeException == null && readbackException == null)
                        {
                            goodWrite = new List<MIRINIAItem>();
                            foreach (string name in remainingFailedWrites)
                            {
                                MIRINIAItem item = this.Environment.GetItem(name);
                                goodWrite.Add(item);
                            }
                        }
                        // The write loop runs again from its first pass.
                        retry = true;
                    }
                    else if (choice == 1)
                    {
                        // Leaves the write loop and falls through to the restore loop below.
                        manualRevert = true;
                    }
                    else
                    {
                        // Ignore: returns keeping whatever was written, with no undo.
                        return;
                    }
                }
            } while (retry);
            // Items that failed the first readback are left out of the undo. Everything else in
            // the full write list is restored from realEnvironment.
            List<string> revertWriteNames = new List<string>();
            foreach (MIRINIAItem item in fullWrite)
            {
                if (failedWrites.IndexOf(item.Name) == -1)
                {
                    revertWriteNames.Add(item.Name);
                }
            }
            // revertWriteNames takes the restores that failed, so each retry restores only the items
            // whose restore failed last time. After an exception the same list is tried again.
            while (manualRevert)
            {
                // Cleared first, so the loop ends unless a prompt answers Yes.
                manualRevert = false;
                goodWrite.Clear();
                // Restores use the baseline values read before the write.
                goodWrite.AddRange(realEnvironment.GetItems(revertWriteNames, MIRINIAOp.NullProgressCallback));
                newOperationName("Restoring original data");
                List<string> failedRestores;
                WriteWithReadback(goodWrite, out writeException, out failedRestores);
                // Example: restoring A, B and C where only B reads back wrong makes the next
                // attempt restore only B; after an exception the list stays unchanged.
                if (writeException == null) revertWriteNames = failedRestores;
                if (writeException != null || revertWriteNames.Count > 0)
                {
                    // Option 0 is Yes; choice starts at 0, and any answer other than 0 ends the
                    // loop with the restore incomplete.
                    int choice = 0;
                    string[] options = new string[] { "&Yes", "&No" };
                    if (writeException != null)
                    {
                        choice = interactionRequired("Error while restoring",
                           "An error was encountered while restoring the backup file.  Would you like to try again?",
                           options, 0);
                    }
                    else
                        if (revertWriteNames.Count > 0)
                        {
                            choice = interactionRequired("Some items not restored successfully",
                                "The following items failed to restore successfully.  Would you like to try again?\n" +
                                string.Join("\n", revertWriteNames.ToArray()), options, 0);
                        }
                    if (choice == 0)
                    {
                        manualRevert = true;
                    }
                }
                else
                {
                    // Shown once, after an attempt in which nothing failed; manualRevert is
                    // already false, so the loop ends.
                    interactionRequired("Restore complete", "Restore completed successfully", new string[] { "&OK" }, 0);
                }
            }
        }

        /// <summary>
        /// Writes toWrite, reads the same names back and lists those whose readback is not Equal to
        /// the sent item; exceptions are caught and returned through writeException instead of
        /// thrown.
        /// </summary>
        private void WriteWithReadback(List<MIRINIAItem> toWrite, out Exception writeException, out List<string> failedWrites)
        {
            failedWrites = new List<string>();
            writeException = null;
            try
            {
                newOperationName("Writing new data to MIRINIA");
                // Both the write and the readback report to ProgressMade subscribers.
                this.Connection.PutItems(toWrite, progressMade);
                List<string> names = new List<string>();
                Dictionary<string, MIRINIAItem> sentItems = new Dictionary<string, MIRINIAItem>();
                foreach (MIRINIAItem item in toWrite)
                {
                    names.Add(item.Name);
                    // With duplicate names the last item sent is the one compared.
                    sentItems[item.Name] = item;
                }
                newOperationName("Checking for successful write");
                // Only items returned by GetItems are compared, so a name the read leaves out is
                // not counted as failed.
                IEnumerable<MIRINIAItem> readFromMIRINIA = this.Connection.GetItems(names, progressMade);
                foreach (MIRINIAItem item in readFromMIRINIA)
                {
                    // A returned name that was not sent throws KeyNotFoundException here, which
                    // ends the check through the catch below.
                    MIRINIAItem sent = sentItems[item.Name];
                    if (!item.Equals(sent))
                    {
                        failedWrites.Add(item.Name);
                    }
                }
            }
            catch (Exception e)
            {
                // Names already added to failedWrites are kept, so the caller sees a partial list
                // alongside the exception.
                writeException = e;
            }
        }
    }
}
