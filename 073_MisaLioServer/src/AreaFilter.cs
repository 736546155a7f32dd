/*
 * Enforces per-caller authorization on data and sets the process working directory.
 * FilterSerializedGuids filters a serialized GUID list in place and reports whether anything
 * readable is left. PruneArea walks an area tree depth-first, strips unauthorized data points and
 * drops child areas left empty. SetWorkingDirectory points the process at the common application
 * data folder. The methods share no state.
 */
using System;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server
{
    class AreaFilter
    {
        /// <summary>
        /// Unauthenticated callers get false and fully authorized ones get true, with hints
        /// untouched in both cases; only Authenticated callers have their list filtered. Example:
        /// three GUIDs with one disallowed gives removedCount 1, hints reserialized with two
        /// entries, and a result of true.
        /// </summary>
        public static bool FilterSerializedGuids(ref string hints, WebSecurity.Authorization<Guid> authorization)
        {
            switch (authorization.Status)
            {
                case WebSecurity.AuthorizationStatus.NotAuthenticated:
                    return false;

                case WebSecurity.AuthorizationStatus.Authenticated:
                    Common.SerializableGuidList readableGuids = new Common.SerializableGuidList();
                    readableGuids.Deserialize(hints);
                    var removedCount = readableGuids.RemoveAll(g => !authorization.IsAllowed(g));
                    if (removedCount > 0)
                    {
                        TraceUtil.Warning("{0} HintList values are not authorized", removedCount);
                        // Hints is rewritten only when something was removed, so an all-allowed
                        // list keeps its original text.
                        hints = readableGuids.Serialize();
                    }
                    return readableGuids.Count > 0;

                // Any status other than the two above lands here and grants access with hints
                // unchanged.
                default: //  User authorized
                    return true;
            }
        }

        /// <returns>
        /// number of removed DataPoints
        /// </returns>
        public static int PruneArea(Common.Dto.History.AreaDefinitionItem area, WebSecurity.Authorization<Guid> authorization)
        {
            int removed = 0;

            removed += area.DataPoints.RemoveAll(dataPoint => !authorization.IsAllowed(dataPoint.Id));
            if (removed > 0)
            {
                TraceUtil.Info("{0} DataPoints were removed, because access to these DataPoints is not authorized. AreaName={1}, AreaId={2}.", removed, area.Name, area.Id);
            }

            foreach (var subArea in area.Areas)
            {
                // Counts from every depth are summed, so the return value covers the whole
                // subtree.
                removed += PruneArea(subArea, authorization);
            }

            // Runs after the recursion so a child emptied by its own pruning is dropped too; the
            // area passed in is never removed itself, only its children.
            area.Areas.RemoveAll(a => a.DataPoints.Count == 0 && a.Areas.Count == 0);

            return removed;
        }

        public static bool SetWorkingDirectory()
        {
            // Returns true only when the folder exists and changing into it succeeds; both failure
            // paths log and return false.
            var managedPipelineModeFilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StaticSettings.AppDataFolderName);
            if (System.IO.Directory.Exists(managedPipelineModeFilePath))
            {
                try
                {
                    // re-set the working directory to the safe Application Data folder
                    System.IO.Directory.SetCurrentDirectory(managedPipelineModeFilePath);
                    return true;
                }
                catch (Exception ex)
                {
                    TraceUtil.Error($"Error setting CWD to {managedPipelineModeFilePath}: {ex.Message}");
                    return false;
                }                
            }
            else
            {
                TraceUtil.Error($"Could not find {managedPipelineModeFilePath} to set working directory");
            }

            return false;
        }
    }
}
