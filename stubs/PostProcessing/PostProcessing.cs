// Stand-in for Unity's Post-Processing Stack v1 (UnityEngine.PostProcessing): a behaviour holding its profile, and a
// profile holding a colour-grading model with its settings; nothing is rendered.
namespace UnityEngine.PostProcessing
{
    public class ColorGradingModel
    {
        public struct BasicSettings
        {
            public float saturation, contrast;
        }

        public struct Settings
        {
            public BasicSettings basic;
        }

        private bool m_Enabled;
        private Settings m_Settings = DefaultSettings();

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public Settings settings { get { return m_Settings; } set { m_Settings = value; } }

        static Settings DefaultSettings()
        {
            Settings s = new Settings();
            s.basic.saturation = 1f;
            s.basic.contrast = 1f;
            return s;
        }
    }

    public class PostProcessingProfile : ScriptableObject
    {
        private ColorGradingModel m_ColorGrading = new ColorGradingModel();
        // The profile the model belongs to. Instantiate copies fields shallowly here (Unity copies the whole
        // asset), so a clone still points at the original's model and takes its own copy on first use.
        private PostProcessingProfile m_ModelOwner;

        public PostProcessingProfile()
        {
            m_ModelOwner = this;
        }

        public ColorGradingModel colorGrading
        {
            get
            {
                if (!ReferenceEquals(m_ModelOwner, this))
                {
                    ColorGradingModel copy = new ColorGradingModel();
                    copy.enabled = m_ColorGrading.enabled;
                    copy.settings = m_ColorGrading.settings;
                    m_ColorGrading = copy;
                    m_ModelOwner = this;
                }
                return m_ColorGrading;
            }
        }
    }

    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }
}
