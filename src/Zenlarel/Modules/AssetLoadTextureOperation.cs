/*
 * Asks ResourceLoader for a texture by file name on every Update. Update stops when the call
 * returns a texture or an error message, and IsDone checks the same two conditions. Both Texture
 * and Error are overwritten on each call.
 */
using UnityEngine;

namespace Zenlarel.Modules
{
    public class AssetLoadTextureOperation : AssetLoadOperation
    {
        protected string m_FileName;
        protected string m_Error;
        protected Texture2D m_Texture;

        public AssetLoadTextureOperation(string fileName)
        {
            m_FileName = fileName;
        }

        public override string Error
        {
            get { return m_Error; }
        }

        public override float Progress
        {
            get { return 0; }
        }

        public Texture2D Texture
        {
            get { return m_Texture; }
        }

        public override bool Update()
        {
            // The out argument replaces m_Error on every call, so the error seen is always from
            // the latest lookup.
            m_Texture = ResourceLoader.Instance.GetLoadedTexture(m_FileName, out m_Error);
            if (!string.IsNullOrEmpty(m_Error))
                return false;
            if (m_Texture != null)
                return false;
            return true;
        }

        public override bool IsDone()
        {
            if (!string.IsNullOrEmpty(m_Error))
                return true;
            return m_Texture != null;
        }
    }
}
