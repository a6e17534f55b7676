// Stand-in for the Unity UI API (UnityEngine.UI.Dropdown): option list, selected value (clamped, raising
// onValueChanged when it changes) and the caption text showing the selected option.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        /// <summary>
        /// Unlike Unity's OptionData, whose text can also be set and which carries an image, this
        /// one takes its text only through the constructor.
        /// </summary>
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }

            public string text { get { return m_Text; } }
        }

        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private Text m_CaptionText;
        [SerializeField] private int m_Value;
        private List<OptionData> m_Options = new List<OptionData>();
        private DropdownEvent m_OnValueChanged = new DropdownEvent();
        // Instantiate shares the event object with the original; a clone (other instance id) takes a fresh one.
        private int m_OwnerId;

        private void EnsureOwnState()
        {
            if (m_OwnerId == GetInstanceID()) return;
            m_OwnerId = GetInstanceID();
            if (m_Options == null) m_Options = new List<OptionData>();
            m_OnValueChanged = new DropdownEvent();
        }

        public List<OptionData> options
        {
            get { EnsureOwnState(); return m_Options; }
        }

        public DropdownEvent onValueChanged
        {
            get { EnsureOwnState(); return m_OnValueChanged; }
        }

        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<string> options)
        {
            for (int i = 0; i < options.Count; i++) this.options.Add(new OptionData(options[i]));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        /// <summary>
        /// Only the caption text is refreshed here; Unity's Dropdown also updates its caption
        /// image.
        /// </summary>
        public void RefreshShownValue()
        {
            if (m_CaptionText == null) return;
            OptionData data = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : null;
            m_CaptionText.text = (data != null && data.text != null) ? data.text : string.Empty;
        }
    }
}
