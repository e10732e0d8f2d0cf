/*
 * Connects the program to a Ubisense location cell and its tag configuration. Init loads the
 * available cells into a MultiCell, keeps its schema in a static field and registers
 * UpdateHandler. UpdateHandler turns each location row whose object is a tag into an
 * OnTagLocationChange event carrying the ID, coordinates, time and standard error.
 * ChangeAllTagsUpdateRate and GetActiveTags each open their own client connections and read
 * transaction. The first writes new QoS parameters for every configured tag; the second rebuilds
 * the availableTags list that GetNumberofActiveTags counts, so that count reflects only the last
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Ubisense.ULocation;
using Ubisense.ULocationIntegration;
using Ubisense.UBase;
using ULocationEngine = Ubisense.ULocationEngine;
using ULocationIntegration = Ubisense.ULocationIntegration;


namespace PelveTra
{
    /// <summary>
    /// Receives one tag position: the ID as text from Tag.ConvertIdToString with '-', the same ID
    /// as a number, the coordinates, the row's time and its standard error.
    /// </summary>
    public delegate void TagLocationUpdateHandler(string tagIDText, UInt64 tagID, double x, double y, double z, DateTime t, double stderr);

    public class GARSALIAUbisenseTagLocations
    {
        /// <summary>
        /// Raised only from UpdateHandler, only for tag objects and only while something is
        /// subscribed.
        /// </summary>
        public event TagLocationUpdateHandler OnTagLocationChange;
        /// <summary>
        /// Shared by all instances; each call to Init on any instance replaces it with the loaded
        /// cell's schema.
        /// </summary>
        static CellData.Schema cellData = new CellData.Schema(false);

        public Boolean Init()
        {

            MultiCell cell = new MultiCell();

            // Every cell the MultiCell reports is loaded before its schema is taken and the
            // handler attached.
            foreach (KeyValuePair<string, Cell> kvp in cell.GetAvailableCells())
                cell.LoadCell(kvp.Value, true);

            cellData = cell.Schema;
            // UpdateHandler receives the old and new row for location changes in this schema; Init
            // returns true on every path that does not throw.
            CellData.Location.AddUpdateHandler(cellData, UpdateHandler);

            return true;
        }

        private void UpdateHandler(CellData.Location.RowType old, CellData.Location.RowType newLoc)
        {
            DateTime time;
            double stdErr;

            String x = newLoc.position_.P.X.ToString();
            String y = newLoc.position_.P.Y.ToString();
            String z = newLoc.position_.P.Z.ToString();
            time = newLoc.time_;
            stdErr = newLoc.accuracy_.stderr_;

            // Locations of non-tag objects are skipped, and the type check compares the dynamic
            // type name as a string.
            if ((newLoc.object_.DynamicType.Name == "ULocationIntegration::Tag")&&(OnTagLocationChange!=null))
            {
                ULocationIntegration.Tag t = new ULocationIntegration.Tag();
                // Narrow binds the row's generic object reference to the tag proxy so PhysicalId
                // can be read from it.
                t.Narrow(newLoc.object_);
                String idText = Tag.ConvertIdToString(t.PhysicalId, '-');

                // Coordinates are passed as the row's doubles, not as the strings built above.
                OnTagLocationChange(idText, t.PhysicalId, newLoc.position_.P.X, newLoc.position_.P.Y, newLoc.position_.P.Z, time, stdErr);

            }

        }

        /// <summary>
        /// Changes the update rates of all tags and sets the global filter to the applied QOS values
        /// </summary>
        /// <param name="sqosVal">The static (non-moving) QOS value to configure in the format x.y</param>
        /// <param name="fqosVal">The moving (filter) QOS value to configure in the format x.y</param>
        /// <param name="thresholdVal">The speed threshold value at which the QOS value is changed to filter</param>
        /// <returns>Boolean indicating action was a success or not</returns>
        public Boolean ChangeAllTagsUpdateRate(Byte sqosVal, Byte fqosVal, float thresholdVal)
        {
            ULocationEngine.TagConfigurationUpdate.Schema tconfigUpd = new ULocationEngine.TagConfigurationUpdate.Schema(true);
            ULocationEngine.TagConfiguration.Schema tconfig = new ULocationEngine.TagConfiguration.Schema(false);

            tconfigUpd.ConnectAsClient();
            tconfig.ConnectAsClient();

            List<string> errorList = null;
            using (ULocationEngine.TagConfiguration.ReadTransaction Rtx = tconfig.ReadTransaction())
            {
                // Every tag gets this same filter name, so all tags share one filter setting.
                string filterName = "GARSALIA Global Filter";

                foreach (ULocationEngine.TagConfiguration.TagHasParameters.RowType row in ULocationEngine.TagConfiguration.TagHasParameters.tag_(Rtx))
                {
                    ULocationEngine.TagConfiguration.TagHasParameters.RowType tagRow= row;
                    string idText = Tag.ConvertIdToString((UInt64)tagRow.tag_.Id, '-');
                    string msg = idText + " " + tagRow.qos_.lower_ + " " + tagRow.qos_.upper_ + " " + tagRow.filter_;
                    UInt64 idNum = Tag.ConvertStringToId(idText);
                    // Each QoS is built from the static value, the moving value and the speed
                    // threshold, in that order.
                    ULocationEngine.QoS updQOS = new ULocationEngine.QoS(sqosVal, fqosVal, thresholdVal);
                    ULocationEngine.Tag encispotTag = new ULocationEngine.Tag((uint)idNum);
                    // The tag reference from the row is passed on; errorList starts null and goes
                    // by reference, and its content is not checked, so the method returns true
                    // regardless.
                    tconfigUpd.insert_tag_parameters(tagRow.tag_, filterName, updQOS, ref errorList);
                }
            }

            return true;
        }

        private ArrayList availableTags = new System.Collections.ArrayList();

        /// <summary>
        /// Returns the number of tags currently in the locationengine config.
        /// </summary>
        public int GetNumberofActiveTags()
        {
            // Counts the list filled by the last GetActiveTags call, so it returns 0 before any
            // such call.
            return availableTags.Count;
        }

        /// <summary>
        /// Refresh the location engine tag configuration, updating the number of active tags.
        /// </summary>
        public void RefreshTags()
        {
            // The returned array is discarded; only the refill of availableTags matters here.
            GetActiveTags();
        }

        /// <summary>
        /// Gets an array of tag URI strings currently in the locationengine config.
        /// </summary>
        public string[] GetActiveTags()
        {
            ULocationEngine.TagConfigurationUpdate.Schema tconfigUpd = new ULocationEngine.TagConfigurationUpdate.Schema(true);
            ULocationEngine.TagConfiguration.Schema tconfig = new ULocationEngine.TagConfiguration.Schema(false);

            tconfigUpd.ConnectAsClient();
            tconfig.ConnectAsClient();
            
            using (ULocationEngine.TagConfiguration.ReadTransaction Rtx = tconfig.ReadTransaction())
            {
                // Clearing first means the list holds only IDs from this read, with none left from
                // earlier calls.
                availableTags.Clear();
                foreach (ULocationEngine.TagConfiguration.TagHasParameters.RowType row in ULocationEngine.TagConfiguration.TagHasParameters.tag_(Rtx))
                {
                    string idText = Tag.ConvertIdToString((UInt64)row.tag_.Id, '-');
                    availableTags.Add(idText);
                }

                // Copies into a new typed array, so callers get a snapshot that later refreshes do
                // not change.
                string[] availableTagsArray = new string[availableTags.Count];
                for (int i = 0; i < availableTags.Count; i++)
                {
                    availableTagsArray[i] = availableTags[i] as string;
                }
                return availableTagsArray;
            }
        }


    }
}
