/*
 * Dresses a hero model for display. It places item models under the hat, weapon and shield points,
 * shows the backpack object matching the upgrade index, and sets the sprite of each customisation
 * image. The Hero overload only pulls these values from the hero and passes them to the one that
 * does the work.
 */
using UnityEngine;
using UnityEngine.UI;
using pellavel.unity;
using rpg.gameitem;

namespace rpg.gameobject
{
	/// <summary>
	/// A posed hero of the ending: its hat, weapon and shield models, its backpack and its
	/// customisation layers.
	/// </summary>
	public class HeroAvatar : MonoBehaviour
	{
		[SerializeField] Transform _HatPoint;
		[SerializeField] Transform _WeaponPoint;
		[SerializeField] Transform _ShieldPoint;
		[SerializeField] GameObject[] _Backpacks;
		[SerializeField] Image _Hair;
		[SerializeField] Image _Glasses;
		[SerializeField] Image _Mask;
		[SerializeField] Image _Body;

		public void Setup( Hero hero )
		{
			// A slot with no item becomes a null id, which leaves that attach point empty.
			Setup( hero.hat ? hero.hat.itemID : null, hero.weapon ? hero.weapon.itemID : null, hero.shield ? hero.shield.itemID : null, hero.customisation, hero.backpackUpgradeIndex );
		}

		public void Setup( string hat, string weapon, string shield, Hero.Customisation customisation, int backpackUpgradeIndex )
		{
			SetItem( _HatPoint, hat );
			SetItem( _WeaponPoint, weapon );
			SetItem( _ShieldPoint, shield );
			for ( int i = 0; i < _Backpacks.Length; ++i )
			{
				// Unassigned entries are skipped. An index outside the array hides every backpack.
				if ( _Backpacks[i] )
					_Backpacks[i].SetActive( i == backpackUpgradeIndex );
			}
			SetLayer( _Hair, "hair", customisation.hair );
			SetLayer( _Glasses, "glasses", customisation.glasses );
			// The mask layer loads its sprites under the "face" name, not "mask".
			SetLayer( _Mask, "face", customisation.mask );
			SetLayer( _Body, "body", customisation.body );
		}

		void SetItem( Transform point, string itemID )
		{
			if ( !point )
				return;
			// Walks from the last child so indices stay valid even if children are removed at
			// once.
			for ( int i = point.childCount - 1; i >= 0; --i )
				ObjectHelper.Destroy( point.GetChild( i ) );
			if ( string.IsNullOrEmpty( itemID ) )
				return;
			// If no model exists at that path, the point is left empty.
			var model = ResourceHelper.Load<GameObject>( "Items/" + itemID );
			if ( model )
			{
				var obj = Instantiate( model, point );
				obj.name = itemID;
			}
		}

		static void SetLayer( Image image, string type, int index )
		{
			if ( image )
				image.sprite = ResourceHelper.Load<Sprite>( "UI/HeroCustom/HeroCustom_" + type + ( index + 1 ) );
		}
	}
}
