// Stand-in for UnityEngine.UI.Toggle (isOn, onValueChanged) and ToggleGroup (one toggle on at a time).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A check box. A click flips isOn when active, enabled and interactable; onValueChanged
    /// fires on every set that changes the value, and on a click inside a group that keeps it on.
    /// In a ToggleGroup, turning one on turns the others off.
    /// </summary>
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        #region Fields
        /// <summary>The check mark: shown (enabled) while the toggle is on.</summary>
        public Graphic graphic;

        [SerializeField] private ToggleGroup m_Group;

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField] private bool m_IsOn;
        #endregion

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                SetToggleGroup(value, true);
                PlayEffect();
            }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
            PlayEffect();
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null)
            {
                m_Group.UnregisterToggle(this);
            }
            if (setMemberValue)
            {
                m_Group = newGroup;
            }
            if (newGroup != null && IsActive())
            {
                newGroup.RegisterToggle(this);
            }
            if (newGroup != null && isOn && IsActive())
            {
                newGroup.NotifyToggleOn(this);
            }
        }

        private void Set(bool value, bool sendCallback = true)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            PlayEffect();
            if (sendCallback)
            {
                onValueChanged.Invoke(m_IsOn);
            }
        }

        /// <summary>
        /// The check mark is enabled or disabled here; Unity leaves it enabled and fades its alpha
        /// to 1 or 0.
        /// </summary>
        private void PlayEffect()
        {
            if (graphic != null)
            {
                graphic.enabled = m_IsOn;
            }
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            isOn = !isOn;
        }

        /// <summary>
        /// Only a left click flips the toggle here. Unity's Toggle also flips on a submit event,
        /// such as Return while selected, but this stub does not handle submit.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            InternalToggle();
        }
    }

    /// <summary>
    /// Keeps at most one of its toggles on (exactly one unless allowSwitchOff). Toggles join it while
    /// they are active and enabled.
    /// </summary>
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        [NonSerialized] protected List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff
        {
            get { return m_AllowSwitchOff; }
            set { m_AllowSwitchOff = value; }
        }

        private List<Toggle> Toggles
        {
            get
            {
                if (m_Toggles == null)
                {
                    m_Toggles = new List<Toggle>();
                }
                m_Toggles.RemoveAll(t => t == null);
                return m_Toggles;
            }
        }

        protected override void Start()
        {
            EnsureValidState();
            base.Start();
        }

        protected override void OnEnable()
        {
            EnsureValidState();
            base.OnEnable();
        }

        private void ValidateToggleIsInGroup(Toggle toggle)
        {
            if (toggle == null || !Toggles.Contains(toggle))
            {
                throw new ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", new object[] { toggle, this }));
            }
        }

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            ValidateToggleIsInGroup(toggle);
            foreach (Toggle other in Toggles.ToList())
            {
                if (other == toggle)
                {
                    continue;
                }
                if (sendCallback)
                {
                    other.isOn = false;
                }
                else
                {
                    other.SetIsOnWithoutNotify(false);
                }
            }
        }

        public void UnregisterToggle(Toggle toggle)
        {
            Toggles.Remove(toggle);
        }

        public void RegisterToggle(Toggle toggle)
        {
            if (!Toggles.Contains(toggle))
            {
                Toggles.Add(toggle);
            }
        }

        public void EnsureValidState()
        {
            if (!allowSwitchOff && !AnyTogglesOn() && Toggles.Count != 0)
            {
                Toggles[0].isOn = true;
                NotifyToggleOn(Toggles[0]);
            }
            List<Toggle> active = ActiveToggles().ToList();
            if (active.Count > 1)
            {
                Toggle first = GetFirstActiveToggle();
                foreach (Toggle toggle in active)
                {
                    if (toggle == first)
                    {
                        continue;
                    }
                    toggle.isOn = false;
                }
            }
        }

        public bool AnyTogglesOn()
        {
            return Toggles.Find(x => x.isOn) != null;
        }

        public IEnumerable<Toggle> ActiveToggles()
        {
            return Toggles.Where(x => x.isOn).ToList();
        }

        public Toggle GetFirstActiveToggle()
        {
            return ActiveToggles().FirstOrDefault();
        }

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool oldAllowSwitchOff = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            foreach (Toggle toggle in Toggles.ToList())
            {
                if (sendCallback)
                {
                    toggle.isOn = false;
                }
                else
                {
                    toggle.SetIsOnWithoutNotify(false);
                }
            }
            m_AllowSwitchOff = oldAllowSwitchOff;
        }
    }
}
