/*
 * Generic base for settings that load from XML and track edits. The constructor runs Init, which
 * reads the given node. Stash keeps a Clone, and Unstash compares against that copy through
 * SettingsChanged to set HasChanges. T is the concrete settings type, so Clone and Stashed are
 * typed to it.
 */
using System.Xml;

namespace Obrinex.ApoIdentCommon.ApoConfig
{
    public abstract class SettingsTemplate<T> where T : SettingsTemplate<T>
    {
        /// <summary>
        /// Init is virtual, so the subclass override runs here, before any subclass constructor
        /// body.
        /// </summary>
        public SettingsTemplate()
        {
            Init();
        }


        public SettingsTemplate(XmlNode parent_node)
        {
            Init(parent_node);
        }


        protected virtual void Init(XmlNode parent_node = null)
        {
            if (parent_node != null)
            {
                Read(parent_node);
            }
        }


        public virtual void Stash()
        {
            Stashed = Clone();
            HasChanges = false;
        }


        public virtual void Unstash()
        {
            HasChanges = SettingsChanged();
            Stashed = default;
        }


        public abstract void WriteToXml(XmlDocument doc, XmlNode parent);

        public abstract T Clone();
        protected abstract bool SettingsChanged();
        protected abstract void Read(XmlNode parent_node = null);
        public bool HasChanges { get; set; }

        protected T Stashed { get; set; }

        public bool ForceWriting { get; set; }
    }
}
