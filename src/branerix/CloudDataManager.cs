/*
 * Keeps cloud-recognised targets in a list loaded from disk when the single instance is built; the
 * path passed to the first Instance call is the one used, later paths are ignored. add and remove
 * set the dirty flag that flush checks before writing the whole list back. OnDestory stops the
 * timer, writes pending changes and drops the instance, so the next Instance call reloads from the
 * file.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using LitJson;
using System;

namespace branerix
{
    /// <summary>
    /// Cache of cloud-recognised targets, stored as a JSON array in branerix_dataset.txt under the
    /// given path. Changes reach the file through flush, which a timer also calls every 5000 ms.
    /// </summary>
    public class CloudDataManager
    {
        private string m_path;
        private const string file_name = "branerix_dataset.txt";
        private string absolute_file;
        public List<CloudTargetData> m_dataSets;
        private bool  dirty;
        private const int timer_period = 5000;
        private System.Timers.Timer timer;
        private static int MAXCOUNT = 500;
        private static CloudDataManager DataManagerInstance = null;

        public static CloudDataManager Instance(string path)
        {
            if (DataManagerInstance == null)
            {
                DataManagerInstance = new CloudDataManager(path);
            }
            return DataManagerInstance;
        }

        
        public void OnDestory()
        {
            stop_sync();
            flush();
            m_dataSets.Clear();
            m_dataSets = null;
            DataManagerInstance = null;
        }    

        private CloudDataManager(string path)
        {
            m_path = path;
            init();
            start_sync();
        }

        public bool add(CloudTargetData data)
        {
            // A null or empty keyId, or one already present, is refused with false and leaves
            // dirty unchanged.
            if (string.IsNullOrEmpty(data.keyId) || contains(data.keyId))
            {
                return false;
            }
            // With 501 entries held, the next add clears the list and deletes the file, leaving
            // only the new entry, which the dirty flag then gets written back at the next flush.
            if (m_dataSets.Count > MAXCOUNT)
            {
                clean();
            }
            m_dataSets.Add(data);
            dirty = true;
            return true;
        }

        /// <summary>
        /// Linear scan; returns the first entry with a matching keyId, or null.
        /// </summary>
        public CloudTargetData find(string keyID)
        {
            foreach (CloudTargetData d in m_dataSets)
            {
                if (d.keyId == keyID)
                {
                    return d;
                }
            }
            return null;
        }

        public void remove(string keyID)
        {
            CloudTargetData d = find(keyID);
            if (d != null)
            {
                dirty = true;
                m_dataSets.Remove(d);
            }
        }

        public bool contains(string keyID)
        {
            foreach (CloudTargetData d in m_dataSets)
            {
                if (d.keyId == keyID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Throws away unsaved changes: init builds a new list from the file and resets dirty. The
        /// old list is emptied first, so a list obtained earlier from getCloudDataList is left
        /// empty.
        /// </summary>
        public void reload()
        {
            m_dataSets.Clear();
            init();
        }

        public void flush()
        {
            if (dirty)
            {
                JSONArray array = new JSONArray();
                foreach (CloudTargetData data in m_dataSets)
                {
                    JSONNode node = data.ConvertToJsonNode();
                    array.Add(node);
                }
                // Overwrites the file with the full list each time, not just the changes.
                array.SaveToFile(absolute_file);
                dirty = false;
            }
        }

        /// <summary>
        /// Leaves dirty as it was, so a pending flush writes an empty array back after the file is
        /// deleted.
        /// </summary>
        public void clean()
        {
            m_dataSets.Clear();
            clearFile();
        }

        public int size()
        {
            return m_dataSets.Count;
        }

        /// <summary>
        /// Returns the live list, so changes made through it do not set dirty and reach the file
        /// only with the next flush that another change triggers.
        /// </summary>
        public List<CloudTargetData> getCloudDataList()
        {
            return m_dataSets;
        }

        public void dump()
        {
            System.Console.WriteLine("dump now");
            foreach (CloudTargetData d in m_dataSets)
            {
                System.Console.WriteLine(d.ToString() + "target: " + d.keyId);
            }
        }

        private void init()
        {
            absolute_file = Path.Combine(m_path, file_name);
            dirty = false;
            m_dataSets = new List<CloudTargetData>();
            if (File.Exists(absolute_file))
            {
                // The file must hold a JSON array; each element goes through the CloudTargetData
                // JSON constructor.
                JSONArray array = (JSONArray)JSONNode.LoadFromFile(absolute_file);
                for (var i = 0; i < array.Count; i++)
                {
                    m_dataSets.Add(new CloudTargetData(array[i]));
                }
            }
        }

        private void clearFile()
        {
            if (File.Exists(absolute_file))
                    File.Delete(absolute_file);
        }

        /// <summary>
        /// Elapsed fires on a thread-pool thread, so the flush is handed to the main thread, where
        /// the list changes. The timer repeats every 5000 ms until stop_sync is called.
        /// </summary>
        private void start_sync()
        {
            timer = new System.Timers.Timer();
            timer.Interval = CloudDataManager.timer_period;
            timer.Start();
            timer.Elapsed += sync_daemon;
        }

        /// <summary>
        /// Only stops the timer; flush still works when called directly.
        /// </summary>
        public void stop_sync()
        {
            if (timer.Enabled)
                timer.Stop();
        }

        private void sync_daemon(System.Object sender, ElapsedEventArgs e)
        {
            Ripple.Operation.Single<Ripple.Operation.Timer>.instance().Fire(0, flush);
        }

    }
}
