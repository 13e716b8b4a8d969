/*
 * A singleton registry of recognition keys, split into a cloud list and a local list.
 * initKeyManager restores stored cloud keys through the cloud data manager and loads each one from
 * the LOCAL_CLOUD path. Update then runs each key's UpdateTransformation once per call and
 * refreshes the timestamp of every key with a valid pose. keyMaxCheck trims the cloud list by
 * dropping the least recently seen cloud keys and their bundles, and updateKeyToFile writes
 * persistent cloud keys back. OnDestory deletes the temporary key folder, empties and nulls both
 * lists, and drops the singleton, so the next Instance call builds a new manager.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;

namespace branerix
{
	public class KeyManager: IKEYManager {
		private const string LogTag = "KeyManager   === ";
		private static KeyManager keyInstance = null;

		private CloudDataManager cloudDataManager;

		private const int timer_period = 5000;

		private Timer timer;
		// 客户端接收transformation 队列
		private const int m_keyListLimit = 5;
		/// <summary>
		/// Cloud keys. keyMaxCheck trims this list toward m_keyListLimit entries.
		/// </summary>
		public List<IKEY> m_cloudkeyList;

		public List<IKEY> m_localkeyList;
		public static KeyManager Instance() {
			// Created on first call. The constructor also obtains the CloudDataManager singleton
			// for the resource folder.
			if (keyInstance == null) {
				keyInstance = new KeyManager();
			}
			return keyInstance;
		}

		public bool hasLocalReco=false;

		public Action<RecoResult> actionCloud;
		public Action<RecoResult> actionDynamic;
		private KeyManager ()
		{
			m_cloudkeyList = new List<IKEY> ();
			m_localkeyList = new List<IKEY> ();
			cloudDataManager = CloudDataManager.Instance (ResourceManager.Instance().resourceFolder);
		}

		public void OnDestory(){
			String tempKeyPath = Path.Combine (Application.persistentDataPath, "Data_Temp");
			if (Directory.Exists (tempKeyPath)) {
				DirectoryInfo di = new DirectoryInfo (tempKeyPath);  
				di.Delete (true); 
			}


			this.m_cloudkeyList.Clear ();
			// The lists are set to null here, so this instance must not be used afterwards:
			// clear() checks for null, but Update, addKey, contain and find do not.
			this.m_cloudkeyList=null;

			this.m_localkeyList.Clear ();
			this.m_localkeyList = null;

			KeyManager.keyInstance=null;
			cloudDataManager.OnDestory ();
		}


		public void initKeyManager() {
			if (cloudDataManager != null) {
				loadKeyFromFile();
			}

			start_sync ();
		}

		/// <summary>
		/// Forces every key to be invisible. Keys that were tracking or just recognized become LOST
		/// with their previous visibility reset to 0, so a key bound to a target reports RECOGNIZE
		/// again on its next visible frame.
		/// </summary>
		public void ClearPose(){
			hasLocalReco = false;
			foreach (IKEY key in m_cloudkeyList) {
				key.VisibleValue = 0;
				if (key.Status == KeyStatus.TRACKING || key.Status == KeyStatus.RECOGNIZE) {
					key.Status = KeyStatus.LOST;	
					key.Previous_visibleValue = 0;
				}
			}
			foreach (IKEY key in m_localkeyList) {
				key.VisibleValue = 0;
				if (key.Status == KeyStatus.TRACKING || key.Status == KeyStatus.RECOGNIZE) {
					key.Status = KeyStatus.LOST;	
					key.Previous_visibleValue = 0;
				}
			}
		}

		public bool Update() {
			// Becomes true when any key in either list returns a valid pose during this call.
			hasLocalReco = false;

			foreach (IKEY key in m_cloudkeyList) {
				// Unregistered cloud keys are skipped. Local keys are always updated, and an
				// unregistered one reports -1.
				if(key.TargetID== Key.NO_ID){
					continue;
				}
				if (key.UpdateTransformation(actionCloud,actionDynamic)){
					// A fresh timestamp moves a visible key toward the front when keyMaxCheck
					// sorts the list newest first.
					key.updateTimeStamp();
					hasLocalReco = true;
				}
			}
			foreach (IKEY key in m_localkeyList) {
				if (key.UpdateTransformation(actionCloud,actionDynamic)){
					key.updateTimeStamp();
					hasLocalReco = true;
				}
			}
			return hasLocalReco;
		}

		/// <summary>
		/// A key whose id already exists in either list is rejected, so ids stay unique across both
		/// lists. Cloud-recognized keys go to the cloud list and all others to the local list.
		/// </summary>
		public bool addKey(IKEY key) {
			if (!contain(key.KeyID)) {
					
				if (key.IsCloudReco) {
					if (m_cloudkeyList.Contains (key))
						return false;
					m_cloudkeyList.Add (key);
				}else {
					if (m_cloudkeyList.Contains (key))
						return false;
					m_localkeyList.Add (key);
				}
				return true;
			}else
				return false;
		}

		/// <summary>
		/// If the key's .db file exists in the temporary folder, it is copied into the persistent
		/// Data folder. The key's data is then recorded in the cloud data manager in either case.
		/// </summary>
		public void addKeyToDataManager(IKEY key)
		{
			String tempKeyPath = Path.Combine (Application.persistentDataPath, "Data_Temp");
			String keyPath = Path.Combine (Application.persistentDataPath, "Data");

			if (!Directory.Exists (keyPath)) {
				Directory.CreateDirectory (keyPath);
			}
			if (File.Exists (Path.Combine (tempKeyPath, key.M_RecoResult.KeyId + ".db"))) {
				File.WriteAllBytes (Path.Combine (keyPath, key.M_RecoResult.KeyId + ".db"), File.ReadAllBytes (Path.Combine (tempKeyPath, key.M_RecoResult.KeyId + ".db")));
			}
			CloudTargetData data = new CloudTargetData (key);
			cloudDataManager.add (data);

		}
		public void addImageKey(string path,string keyId)
		{
			// The key is only added, not loaded, so no native target exists yet. UserKeyPath takes
			// effect when load is called later.
			ImageKey imageKey = new ImageKey (keyId);
			imageKey.UserKeyPath = path;
			addKey (imageKey);
		}

		public void removeKey(IKEY key) {
			if (contain(key.KeyID)) {
				m_cloudkeyList.Remove(key);
				m_localkeyList.Remove(key);
				// Stored data is removed only for persistent keys that the data manager holds.
				if (key.Persistent && cloudDataManager.contains (key.KeyID)) {
					cloudDataManager.remove (key.KeyID);
				}
			}
		}


		public IKEY getKeyFromID(string keyID)
		{
			return find (keyID);
		}

		public void removeKeyFromID(string keyID)
		{
			IKEY key = find (keyID);
			if (key != null) {
				removeKey (key);
			}

		}

		/// <summary>
		/// Entries without a key id, or with a type that createKey doesn't know, are skipped. A
		/// created key joins the cloud list even when its load returns false.
		/// </summary>
		public void loadKeyFromFile() {
			//load from resource folder
			List<CloudTargetData> dataList = cloudDataManager.getCloudDataList();
			foreach (CloudTargetData data in dataList) {
				if (data.keyId != null) {
					IKEY key = createKey(data);
					if (key != null) {
						key.load(KeyPathType.LOCAL_CLOUD);
						m_cloudkeyList.Add (key);
					}
				} 
			}


		}

		public void updateKeyToFile() {
			foreach (IKEY key in m_cloudkeyList) {
				if (key.Persistent) {
					// Each persistent cloud key is re-added with its current timestamp, and flush
					// runs once after the loop.
					CloudTargetData data = new CloudTargetData (key.KeyID, key.ImgName, key.KeyGroup, key.SourceID, key.Content, key.Width, key.Height, key.getType(), key.Reference,0);
					if (data!=null) {
						cloudDataManager.add(data);
					}
				}
			}
			cloudDataManager.flush();
		}

		public void ResetKeyStatus()
		{
			foreach (IKEY key in m_cloudkeyList) {
				key.Status = KeyStatus.FREE;
			}
			foreach (IKEY key in m_localkeyList) {
				key.Status = KeyStatus.FREE;
			}
		}


		public List<IKEY> getCloudKeyList() {
			return m_cloudkeyList;
		}

		public List<IKEY> getLocalKeyList() {
			return m_localkeyList;
		}

		public void clear() {
			if(m_cloudkeyList!=null){
				m_cloudkeyList.Clear ();
			}
		}


		public void keyMaxCheck(){
			keyListDebug ();
			// Example: with 7 cloud keys and a limit of 5, the list is sorted newest first, then
			// the entries at index 6 and 5 are removed if they are cloud-recognized.
			if (m_cloudkeyList.Count > m_keyListLimit) {
				ReplaceCloudKey ();
			}
		}


		private void ReplaceCloudKey(){
			orderList();
			// Walking from the end keeps the indices still to be visited valid while items are
			// removed. Keys not marked cloud-recognized are kept, so the list can stay above the
			// limit.
			for (int i = m_cloudkeyList.Count - 1; i >= m_keyListLimit; i--) {
				LogUtil.Log ("--------------------------------ReplaceKey-------------------- " + i);
				IKEY key = m_cloudkeyList.ElementAt(i);
				if (key.IsCloudReco) {
					m_cloudkeyList.Remove (key);
					ResourceManager.Instance ().removeBundle (key.KeyID); 

				}
			}
		}
		private void keyListDebug(){
			LogUtil.Log ("key count " + m_cloudkeyList.Count);
			foreach (IKEY key in m_cloudkeyList) {
				LogUtil.Log (key.KeyID+": time: "+key.Reference);
			}
		}
		private void orderList(){
			// Sort by comparator
			m_cloudkeyList.Sort(new KeyComparer());
		}

		private IKEY createKey(String keyID, KeyType type, bool persistent = false) {
			// ImageKey
			if (type == KeyType.IMAGE) {
				ImageKey imageKey = new ImageKey(keyID, persistent);
				return imageKey;
			}else // FMKey
				if (type == KeyType.FM) {
				FMKey fmKey = new FMKey(keyID, persistent);
				return fmKey;
			} else {
				LogUtil.Log("createkey: unknown key");
				return null;
			}
		}


		private IKEY createKey(CloudTargetData data) {
			if (data.type == KeyType.IMAGE) {
				ImageKey imageKey = new ImageKey(data);
				return imageKey;
			} else
				if (data.type == KeyType.FM) {
					FMKey fmKey = new FMKey(data);
					return fmKey;
				} else {
					LogUtil.Log ("createkey: unknown key");
					return null;
				}
		}

		public bool contain(string id){
			foreach (IKEY key in m_cloudkeyList) {
				if (key.KeyID == id) {
					return true;
				}
			}
			foreach (IKEY key in m_localkeyList) {
				if (key.KeyID == id) {
					return true;
				}
			}
			return false;
		}

		private IKEY find(string id){
			foreach (IKEY key in m_cloudkeyList) {
				if (key.KeyID == id) {
					return key;
				}
			}
			foreach (IKEY key in m_localkeyList) {
				if (key.KeyID == id) {
					return key;
				}
			}
			return null;
		}
		private void start_sync() {
			timer = new System.Timers.Timer ();
			timer.Interval = timer_period;
			timer.Start ();
			timer.Elapsed += new ElapsedEventHandler (sync_daemon);
		}


		/// <summary>
		/// Stops the data manager's sync as well as this timer. The timer is stopped only when it
		/// is running.
		/// </summary>
		public void stop_sync() {
			//reset others
			if(cloudDataManager!=null){
				cloudDataManager.stop_sync ();
			}
			if (timer != null  && timer.Enabled)
				timer.Stop ();
		}
		private void sync_daemon (object sender, ElapsedEventArgs e) {
		
		}
	}

	/// <summary>
	/// Orders keys by Reference, newest first: a later timestamp sorts before an earlier one. Null
	/// keys, then null timestamps, sort to the end. A Reference that DateTime.Parse can't read
	/// throws FormatException and aborts the sort.
	/// </summary>
	public class KeyComparer : IComparer<IKEY>{
		public int Compare(IKEY x, IKEY y) {
			if (x == null && y == null)
				return 0;
			if (x == null)
				return 1;
			if (y == null)
				return -1;
			if (x.Reference == null && y.Reference == null)
				return 0;
			if (x.Reference == null)
				return 1;
			if (y.Reference == null)
				return -1;

			DateTime a = DateTime.Parse(x.Reference);
			DateTime b = DateTime.Parse(y.Reference);
			if (a > b)
				return -1;
			if (a < b)
				return 1;
			return 0;

		}
	}


}
