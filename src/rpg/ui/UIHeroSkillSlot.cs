/*
 * Shows one hero skill slot. Awake loads the icon from the slot's skill type. UpdateSlot reads the
 * skill and its state from the given Hero, then sets the icon tint, the level texts and the
 * quick-panel and upgrade markers. UI_OnClick passes the slot to onClick when a callback is set.
 */
using UnityEngine;
using rpg.gameitem;
using UnityEngine.UI;
using pellavel.unity;

namespace rpg.ui
{
	public class UIHeroSkillSlot : MonoBehaviour
	{
		[SerializeField]
		private Hero.SkillType _SkillType;
		[SerializeField]
		private Image _SkillIcon;
		[SerializeField]
		private Text _SkillLevel;
		[SerializeField]
		private Color _NotAvailableSkillColor;
		[SerializeField]
		private GameObject _SkillLevelObject;
		[SerializeField]
		private GameObject _InQuickPanelObject;
		[SerializeField]
		private GameObject _ReadyToUpgradeObject;
		[SerializeField]
		private Text _NeededHeroLevel;
		[SerializeField]
		private GameObject _AvailableSkillLineObject;
		[SerializeField]
		private Button _InfoButton;

		private Hero.ISkill m_skill;

		public Hero.SkillType skillType
		{
			get { return _SkillType; }
		}

		public Sprite icon { get; private set; }

		public System.Action<UIHeroSkillSlot> onClick { private get; set; }

		public Selectable selectable
		{
			get { return _InfoButton; }
		}
		
		void Awake()
		{
			// The sprite is looked up under Icons/Skills by the enum's name, so each skill type
			// needs a sprite with exactly that name.
			icon = ResourceHelper.Load<Sprite>("Icons/Skills/" + skillType.ToString());
			_SkillIcon.sprite = icon;
		}

		public void UI_OnClick()
		{
			if (onClick != null)
				onClick(this);
		}

		public void UpdateSlot(Hero hero)
		{
			m_skill = hero.GetSkill(skillType);
			// A hero without this skill type hides the whole slot, and the rest of the update is
			// skipped.
			if (m_skill == null)
			{
				gameObject.SetActive(false);
				return;
			}
			gameObject.SetActive(true);

			var nextLevelParams = m_skill.GetNextLevelParams();
			bool hasSkill = m_skill.hasSkill;
			bool available = hero.IsSkillAvailable(m_skill.skillType);
			bool readyToUpgrade = hero.CanUpgradeSkill(m_skill.skillType);
			
			if (_AvailableSkillLineObject)
				_AvailableSkillLineObject.SetActive(available);
			// The icon shows full color only when the skill is both available and learned;
			// otherwise it takes the not-available tint.
			_SkillIcon.color = available && hasSkill ? Color.white : _NotAvailableSkillColor;
			_NeededHeroLevel.gameObject.SetActive(!available);
			// The required level comes from the next level's params; when there are none, the
			// previous text stays.
			if (nextLevelParams != null)
				_NeededHeroLevel.text = Localization.GetUIText("Lv.") + nextLevelParams.hero_level;
			_SkillLevel.text = m_skill.skillLevel.ToString();
			_SkillLevelObject.SetActive(hasSkill);
			// An index of -1 means the skill is not in the quick panel.
			_InQuickPanelObject.SetActive(hero.GetQuickSkillIndex(m_skill.skillType) != -1);
			_ReadyToUpgradeObject.SetActive(readyToUpgrade);
		}
	}
}
