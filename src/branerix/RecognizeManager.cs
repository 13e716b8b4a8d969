/*
 * A singleton that throttles and gates sending camera frames to cloud recognition. recogonize is
 * called per frame and forwards only an occasional call to do_recogonize. That call checks the
 * native feature count against a threshold that adapts, grabs a small frame, mirrors it, encodes
 * it as a JPEG and hands it to CloudReco, whose callback sets the status back to FREE. A
 * one-second timer also moves RECOGNIZING to RECOGNIZED and RECOGNIZED to FREE, so the status
 * returns to FREE within about two ticks even without a callback.
 */
using System;
using UnityEngine;
using System.Threading;
using System.Timers;

namespace branerix {
    public class RecognizeManager : IRecognizeManager {
        private static RecognizeManager InstanceManager = null;

        private const string LogTag = "RecognizeManager: ";
        //云识别线程
        private CloudReco m_cloudReco;

        /// <summary>
        /// Set by start and cleared by stop. recogonize does nothing while it is false.
        /// </summary>
        private bool m_running;

        //当前特征点数目
        private int m_current_recoNum;

        //检测改变的相应间隔
        static readonly int cloud_reco_threshold_num = 60;
        /// <summary>
        /// Example: step counts up from 0 and fires once it exceeds 60, so a request is tried on
        /// every 62nd eligible call. Calls rejected for status, network or token don't advance
        /// step.
        /// </summary>
        private int interval = 60;
        private int step = 0;

        private const int timer_period = 1000;
        
        public static RecognizeManager Instance() {
            if (InstanceManager == null) {
                InstanceManager = new RecognizeManager();
            }
            return InstanceManager;
        }

        /// <summary>
        /// setStatus writes under this lock. The timer handler, which System.Timers raises on a
        /// thread-pool thread, changes status through setStatus.
        /// </summary>
        private object status_lock = new object();

        private CloudRecoStatus status;
		private ICloudRecoEventHandler cloudRecoEvent;
		// 判断阈值变更间隔
		private int step_threahold;
		/// <summary>
		/// The adaptive threshold drops by featureNum_step after each rejected check, but only
		/// while the result stays above featureNum_min.
		/// </summary>
		static readonly int featureNum_step = 10;
		static readonly int featureNum_min = 20;

        protected RecognizeManager() {

            m_cloudReco = new CloudReco();

            m_running = false;


			step_threahold = cloud_reco_threshold_num;


        }

        /// <summary>
        /// Start cloud reco thread.
        /// </summary>
        public void start() {
            m_running = true;

            setStatus(CloudRecoStatus.FREE);
            start_sync();
        }

        /// <summary>
        /// Stop cloud reco thread.
        /// </summary>
        public void stop() {
            m_running = false;
            setStatus(CloudRecoStatus.STOP);
            stop_sync();
        }

        public void updateStatus(CloudRecoStatus cloudStatus)
        {
            setStatus(cloudStatus);
        }

        public CloudRecoStatus getStatus()
        {
            return status;
        }

        /// <summary>
        /// recogonize the specified cameraColorCloud.
        /// </summary>
        /// <param name="cameraColorCloud">Camera color cloud.</param>
        public void recogonize(Texture2D cameraColorCloud) {
            if (!m_running) return;

            if (status != CloudRecoStatus.FREE) return;

            // Requires network reachability and a non-empty auth token.
            if (Application.internetReachability == NetworkReachability.NotReachable || String.IsNullOrEmpty(AuthResult.getToken())) {
                return;
            }

            if (step > interval) {
                do_recogonize(cameraColorCloud);
                step = 0;
            } else {
                step += 1;
            }
        }

        public void do_recogonize(Texture2D cameraColorCloud) {
            if (cameraColorCloud == null) return;

            // Marks busy before the feature check. Too few features or a failed frame grab
            // returns to FREE.
            status = CloudRecoStatus.RECOGNIZING;
            updateFeatureNum();
            if (cloud_reco_juge_recNum()) {
                // Once a frame passes the feature check, the threshold returns to 60 for later
                // attempts.
                reset_step_threahold ();
                byte[] cloudData = updateFrameSmall(cameraColorCloud);
                if (cloudData != null)
                    start_cloud_reco(cloudData);
                else
                    status = CloudRecoStatus.FREE;
            }
            else {
                status = CloudRecoStatus.FREE;
            }
        }

        private void setStatus(CloudRecoStatus cloudStatus) {
            lock (status_lock) {
                status = cloudStatus;
            }
        }

        /// <summary> send request to cloud reco server</summary>
        private void start_cloud_reco(byte[] data) {
			if(cloudRecoEvent!=null){
				cloudRecoEvent.OnCloudStart ();
			}

			m_cloudReco.cloudReco(data,(CloudReco.CloudRecoResult result)=>{
				if(cloudRecoEvent!=null){
					cloudRecoEvent.OnCloudComplete(result);
				}
				setStatus(CloudRecoStatus.FREE);
			});
			
        }

		public void RegisterCloudRecoEventHandler(ICloudRecoEventHandler eventHandler){
			this.cloudRecoEvent = eventHandler;
		}

        private byte[] updateFrameSmall(Texture2D cameraColorCloud) {
            Color32[] data = null;
            byte[] pushData = null;
            int ans = -1;
            // Size is the shorter texture side and goes to the native call. The buffer holds a
            // full width × height of pixels so that SetPixels32 can fill the whole texture.
            int size = (cameraColorCloud.width > cameraColorCloud.height) ? cameraColorCloud.height : cameraColorCloud.width;
            data = new Color32[cameraColorCloud.width * cameraColorCloud.height];
            ans = HiARPlugin.hiarUpdateSmallFrame32(size, data);
            // A non-zero return means no frame was produced; null is then returned and the caller
            // sets the status back to FREE.
            if (ans == 0) {
                cameraColorCloud.SetPixels32(data);
                cameraColorCloud.Apply(false);

                Texture2D mirTexture = HiARUtils.MirPic(cameraColorCloud);
                // The mirrored copy is encoded at JPEG quality 80 and destroyed at once. The input
                // texture keeps the unmirrored pixels.
                pushData= mirTexture.EncodeToJPG(80);
                UnityEngine.Object.Destroy(mirTexture);
                return pushData;
            }

            return null;
        }

        /// <summary>
        /// Example: 50 features fails the 60 check, the threshold drops to 50, and 50 is not above
        /// 50, so the result is false. On the next attempt it drops to 40 and 50 passes. The
        /// threshold never goes below 30, because 30 − 10 is not above 20.
        /// </summary>
        private bool cloud_reco_juge_recNum() {

            int feaNum = getCurrentFeatureNum();

            if (feaNum > cloud_reco_threshold_num) {
                return true;
            }else{
                int temp = step_threahold - featureNum_step;
                if (temp > featureNum_min)
                {
                    step_threahold = temp;
                }
                if (feaNum > step_threahold) {
                    return true;
				}
			}

			LogUtil.Log("recNum is to little: " + feaNum);
			return false;
        }

		private void reset_step_threahold(){
			step_threahold = cloud_reco_threshold_num;
		}

        /// <summary> acquire the num of recofeature in camera preview frame </summary>
        private int getCurrentFeatureNum() {
            return m_current_recoNum;
        }

        /// <summary> update the num of recofeature in camera preview frame </summary>
        private void updateFeatureNum() {
            int num = 0;
            HiARPlugin.hiarGetFeaturesNumOfImage(out num);
            m_current_recoNum = num;
        }

        private bool isImageStable() {
            int ans = -1;
            ans = HiARPlugin.hiarDetectMotion();
            if (ans == 0) {
                return true;
            }
            return false;
        }
            private System.Timers.Timer timer;
        /// <summary>
        /// A new timer is created on each call, raising Elapsed on a thread-pool thread every
        /// second.
        /// </summary>
        private void start_sync() {
            timer = new System.Timers.Timer();
            timer.Interval = timer_period;
            timer.Start();
            timer.Elapsed += new ElapsedEventHandler(sync_daemon);

        }

        public void stop_sync() {
			if (timer != null && timer.Enabled)
				timer.Stop ();
        }

        /// <summary>
        /// Each tick advances one step, RECOGNIZING to RECOGNIZED and RECOGNIZED to FREE, and
        /// leaves any other status as it is.
        /// </summary>
        private void sync_daemon(object sender, ElapsedEventArgs e) {
            LogUtil.Log("clear the status now");
            if (status == CloudRecoStatus.RECOGNIZING) {
                setStatus(CloudRecoStatus.RECOGNIZED);
            } else if (status == CloudRecoStatus.RECOGNIZED) {
                setStatus(CloudRecoStatus.FREE);
            }
        }
    }
}
