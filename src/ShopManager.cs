/*
 * Builds the shop catalogue in Awake and defines the item kinds, all priced in resources and paid
 * through GalvoTix.Score.WithdrawResources. The kinds build on each other: ExtendedShopItem adds a
 * price factor that can last for a single purchase, and SellableShopItem adds a refund.
 * PermamentItem is bought once, and LeveledItem walks an array of PermamentItem prices one level
 * per purchase. A purchase that cannot be paid leaves the item unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShopManager : MonoBehaviour {
	/// <summary>
	/// Consumible Items
	/// We can access the current value in items.Factor
	/// </summary>
	public ExtendedShopItem	headStart;
	
	public Dictionary<string, LeveledItem> leveledItems = new Dictionary<string, LeveledItem>();
	public Dictionary<string, PermamentItem> customizationItems = new Dictionary<string, PermamentItem>();
	public Dictionary<string, SellableShopItem> oneShotItems  = new Dictionary<string, SellableShopItem>();

	/// <summary>
	/// Dictionary.Add throws on a repeated key, so each name may appear once. An item priced 0 can
	/// be bought with any non-negative balance.
	/// </summary>
	void Awake(){
		oneShotItems.Add("ouroburos", new SellableShopItem(750));
		oneShotItems.Add("noHurry",   new SellableShopItem(1000));
		oneShotItems.Add("fertility", new SellableShopItem(1500));
		oneShotItems.Add("pinch",     new SellableShopItem(1500));
			
		headStart = new ExtendedShopItem(2500);
	
		customizationItems.Add("tailClassic",  new PermamentItem(250));
		customizationItems.Add("tailPanStarrs", new PermamentItem(3000));
		customizationItems.Add("cometClassic", new PermamentItem(0));
		customizationItems.Add("cometPanStarrs", new PermamentItem(1000));
		customizationItems.Add("cometSteamPunk", new PermamentItem(10000));
		customizationItems.Add("themeClassic", new PermamentItem(250));
		customizationItems.Add("themeSteamPunk", new PermamentItem(15000));
		customizationItems.Add("setPanStarrs", new PermamentItem(3500));
		customizationItems.Add("cometAlien", new PermamentItem(15000));
		customizationItems.Add("tailAlien", new PermamentItem(5000));
		customizationItems.Add("tailSteamPunk",  new PermamentItem(5000));
		customizationItems.Add("themeAlien", new PermamentItem(15000));
		customizationItems.Add("cometGGJ", new PermamentItem(0));
		customizationItems.Add("tailGGJ", new PermamentItem(0));

		// All five leveled items share the same five-step price ladder, from 250 to 12000.
		leveledItems.Add("magnet",  new LeveledItem(new PermamentItem[]{ new PermamentItem(250), new PermamentItem(1000), new PermamentItem(3000), new PermamentItem(7000), new PermamentItem(12000) }));
		leveledItems.Add("thickGlacier",  new LeveledItem(new PermamentItem[]{ new PermamentItem(250), new PermamentItem(1000), new PermamentItem(3000), new PermamentItem(7000), new PermamentItem(12000) }));
		leveledItems.Add("coinMulti", new LeveledItem(new PermamentItem[]{ new PermamentItem(250), new PermamentItem(1000), new PermamentItem(3000), new PermamentItem(7000), new PermamentItem(12000) }));
		leveledItems.Add("rage", new LeveledItem(new PermamentItem[]{ new PermamentItem(250), new PermamentItem(1000), new PermamentItem(3000), new PermamentItem(7000), new PermamentItem(12000) }));
		leveledItems.Add("resourceSatelite",  new LeveledItem(new PermamentItem[]{ new PermamentItem(250), new PermamentItem(1000), new PermamentItem(3000), new PermamentItem(7000), new PermamentItem(12000) }));
	}
	
	public class ShopItem
	{
		protected int    _price;		
	 
		public ShopItem(int price){
			_price = price;
		}

		/// <summary>
		/// A plain item only charges; nothing records ownership.
		/// </summary>
		public virtual bool Buy(){		
			return GalvoTix.Score.WithdrawResources(_price);			
		}

		public virtual int Price{
			get{ return _price; }
		}
	};
	
	public class ExtendedShopItem : ShopItem
	{
		private float	_factor		 = 1f;
		protected bool  _factorForOnce;

		public ExtendedShopItem(int price) : base(price)
		{
			_price = price;
		}
		
		public float Factor {
			get { return _factor; }
		}

		/// <summary>
		/// A negative factor becomes 0.1; a factor of 0 is kept and makes the item free.
		/// </summary>
		public void ApplyFactor(float factor){
			if(factor<0)
				factor = 0.1f;
			_factor = factor;
		}

		/// <summary>
		/// The next successful Buy or Sell resets the factor to 1; a failed Buy keeps it.
		/// </summary>
		public void ApplyFactorForOnce(float factor){
			ApplyFactor(factor);
			 _factorForOnce = true;
		}

		public void ResetFactor(){
			_factor = 1f;
		}

		public int OriginalPrice{
			get { return _price; }
		}
		
		/// <summary>
		/// Truncates toward zero: 2500 with factor 0.75 costs 1875, and 250 with 0.333 costs 83.
		/// </summary>
		public override int Price{
			get { return (int)(_price*_factor); }
		}

		public override bool Buy ()
		{
			if(GalvoTix.Score.WithdrawResources(Price)) {
				if (_factorForOnce) {
					_factorForOnce = false;
					ResetFactor ();	
				}
				return true;
			}
			return false;
		}			
	}		

	public class SellableShopItem : ExtendedShopItem
	{
		public bool isBought;
		private int _paidPrice;
		
		public SellableShopItem(int price) : base(price)
		{
			_price = price;
		}
		
		public override bool Buy()
		{
			// Buys only when not owned and remembers the charged price for Sell.
			if(!isBought && GalvoTix.Score.WithdrawResources(Price))
			{
				_paidPrice = Price;
				if (_factorForOnce) {
					_factorForOnce = false;
					ResetFactor ();	
				}
				isBought = true;
				return true;				
			} 
			return false;
		}
		
		public virtual bool Sell()
		{
			if(isBought)
			{
				// Refunds what Buy charged, whatever the factor is now.
				GalvoTix.Score.DepositResources(_paidPrice);
				if (_factorForOnce) {
					_factorForOnce = false;
					ResetFactor ();	
				}
				isBought = false;
				return true;
			}
			return false;
		}
	};
	
	public class PermamentItem : ExtendedShopItem
	{
		public bool isBought;
		
		public PermamentItem(int price) : base(price)
		{
			
		}
		
		/// <summary>
		/// Can be bought once; there is no Sell.
		/// </summary>
		public override bool Buy()
		{
			if(!isBought && GalvoTix.Score.WithdrawResources(Price))
			{
				if (_factorForOnce) {
					_factorForOnce = false;
					ResetFactor ();	
				}
				isBought = true;
				return true;
			} 
			return false;
		}
	};
	
	/// <summary>
	/// Level is the index of the next level to buy: 0 means none bought, and MaxLevel means
	/// complete.
	/// </summary>
	public class LeveledItem
	{
		private PermamentItem[] _levels;
		
		public int Level;
		
		public LeveledItem(PermamentItem[] levels)
		{	
			_levels = levels;
		}
		
		public int MaxLevel{
			get{ return _levels.Length; }
		}

		public int OriginalPrice{
			get {
				if(Level>=_levels.Length) return -1;
				return _levels[Level].OriginalPrice; }
		}

		public int Price{
			get { 
				if(Level>=_levels.Length) return -1; // Max Level, item complete
				return _levels[Level].Price;
			}
		}
		
		public float Factor{
			get {if(Level>=_levels.Length) return -1f; // Max Level, item complete
				return _levels[Level].Factor;
			}
		}

		/// <summary>
		/// Changes only the current level's item, so a factor affects the next purchase and not
		/// later levels.
		/// </summary>
		public void ApplyFactor(float factor)
		{
			_levels[Level].ApplyFactor(factor);
		}
		
		public void ApplyFactorForOnce(float factor){
			_levels[Level].ApplyFactorForOnce(factor);
		}

		public bool Buy(){
			// Level+1 <= MaxLevel is checked before indexing, so at the top level it returns
			// false. Example: magnet at level 0 pays 250 and moves to level 1; at level 5 nothing
			// is charged.
			if(Level+1<=MaxLevel && !_levels[Level].isBought && GalvoTix.Score.WithdrawResources(_levels[Level].Price))
			{
				Level++;
				return true;
			} 
			return false;
		}
	}
}
