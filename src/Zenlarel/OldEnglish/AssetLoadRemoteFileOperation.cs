/*
 * Wraps one Unity WWW download of a URL with an optional timeout. Start creates the request.
 * Update, called once per frame, returns true while the download runs and false once it has
 * finished, failed or timed out, with any failure text left in Error.
 */
using UnityEngine;

namespace Zenlarel.OldEnglish{
    public class AssetLoadRemoteFileOperation : AssetLoadOperation{
        protected WWW m_WWW;
        protected string m_DownloadUrl;
        protected string m_Error;
        private float m_ElapsedTime;
        /// <summary>
        /// Measured in seconds of frame time; zero or a negative value, the default, turns the
        /// timeout off.
        /// </summary>
        private float m_Timeout;

        public AssetLoadRemoteFileOperation(string url, float timeout = -1f){

            m_DownloadUrl = url;
            m_Timeout = timeout;
        }

        public string Error{
            get{
                return m_Error;
            }
        }

        public WWW WWW{
            get{
                return m_WWW;
            }
        }

        public void Start(){
            m_WWW = new WWW(m_DownloadUrl);
        }

        public override bool Update(){
            if (!string.IsNullOrEmpty(m_Error))
                return false;

            if (!string.IsNullOrEmpty(m_WWW.error)){
                m_Error = m_WWW.error;
                return false;
            }

            if (m_WWW.isDone)
                return false;

            // Only Time.deltaTime from calls to Update is added, so time passes toward the timeout
            // only while Update is called every frame.
            if (m_Timeout > 0){
                m_ElapsedTime += Time.deltaTime;
                if (m_ElapsedTime > m_Timeout){
                    // After a timeout m_WWW is null; IsDone and later Updates still work because
                    // both check Error before touching the request.
                    m_WWW.Dispose();
                    m_WWW = null;
                    m_Error = "Timeout";
                    return false;
                }
            }

            return true;
        }

        public override bool IsDone(){
            if (!string.IsNullOrEmpty(m_Error))
                return true;

            return m_WWW.isDone;
        }

        public void Dispose(){
            if (m_WWW != null){
                m_WWW.Dispose();
                m_WWW = null;
            }
            // Setting Error makes IsDone return true and Update return false after disposal, so
            // neither reads the released request.
            m_Error = "disposed";
        }
    }
}
