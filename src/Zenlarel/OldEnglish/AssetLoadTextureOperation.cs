/*
 * Polls FileHelper on each Update for the texture loaded from a file name, and ends once the
 * helper hands back either a texture or an error.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenlarel.OldEnglish{
    public class AssetLoadTextureOperation : AssetLoadOperation{

        protected string m_FileName;
        protected string m_Error;
        protected Texture2D m_Texture;

        public AssetLoadTextureOperation(string fileName){
            
            m_FileName = fileName;
        }

        public string Error{
            get{
                return m_Error;
            }
        }

        public Texture2D Texture{
            get{
                return m_Texture;
            }
        }

        public override bool Update(){

            // Both the texture and Error are overwritten on every call with what the helper
            // returns.
            m_Texture = FileHelper.Instance.GetLoadedTexture(m_FileName,out m_Error);

            if (!string.IsNullOrEmpty(m_Error))
                return false;

            if (m_Texture != null)
                return false;

            return true;
        }

        public override bool IsDone(){

            if (!string.IsNullOrEmpty(m_Error))
                return true;

            return m_Texture != null;
        }
    }
}
