/// <summary>
/// Describes a purchasable store product: its id, the permission codes it grants and an optional
/// price string. Instances come only from the two factory methods. Both refuse to run when no store
/// is set, then build the id, the permissions and the price from the same episode code or season
/// pass number. Price lookup returns null for every id, so PriceString ends up null.
/// </summary>
public class Product
{
	public readonly string Id;
	public readonly string Name;
	public readonly string[] Permissions;
	
	public string PriceString
	{
		get;
		private set;
	}
	
	private Product(string id, string[] permissions, string priceString = null)
	{
		Id = id;
		Permissions = permissions;
		
		// Empty price strings are stored as null, so callers only need to test for null.
		if(string.IsNullOrEmpty(priceString))
		{
			PriceString = null;
		}
		else
		{
			PriceString = priceString;
		}
	}
	
	public static Product ForEpisodePack(EpisodeCode episodeCode)
	{
		if(Utils.Store == Store.None)
		{
			throw new System.NotSupportedException();
		}
		
		// Only the prologue pack covers two episodes, which adds the "_ab" suffix to its id.
		int episodeCount = (episodeCode == EpisodeCode.EP00 ? 2 : 1);
		
		// No silly stuff like ep03_a -- the user has either fully completed season 1 or they have not!
		string productId = GetProductId(episodeCode, episodeCount);
		
		Product product = new Product(
			productId, 
			Product.GetProductPermissions(episodeCode),
			Product.GetProductPrice(productId)
		);
		
		return product;
	}
	
	public static Product ForSeasonPass(int seasonPassNum)
	{
		if(Utils.Store == Store.None)
		{
			throw new System.NotSupportedException();
		}
		
		string productId = GetProductId(seasonPassNum);
		
		Product product = new Product(
			productId,
			Product.GetProductPermissions(seasonPassNum),
			Product.GetProductPrice(productId)
		);
		
		return product;
	}
	
	private static string GetProductId(EpisodeCode episodeCode, int episodeCount = 1)
	{
		// The product is numbered by the episode after the given code, found by underlying value.
		// If EP02_A is declared right after EP01_B, then EP01_B gives 2 and an id ending in
		// "ep02". A code with no successor becomes None, whose number is 0.
		int episodeNum = episodeCode.GetNextEpisodeCode().ToEpisodeNum();
		
		string episodePostfix = (episodeCount == 2 ? "_ab" : null);
		
		// D2 pads the number to two digits, and a null postfix formats as empty text.
		return string.Format("{0}.ep{1}{2}", "com.theaetherlight.iap", episodeNum.ToString("D2"), episodePostfix);
	}
	
	private static string GetProductId(int seasonPassNum)
	{
		// For example, season pass 1 gives an id ending in ".s01".
		return string.Format("{0}.s{1}", "com.theaetherlight.iap", seasonPassNum.ToString("D2"));
	}
	
	public static string[] GetProductPermissions(EpisodeCode currentEpisode)
	{
		// EP00 and EP01_B each grant both halves of the next episode, EP01_A and EP02_A throw, and
		// any other code grants the single permission of the next code.
		switch(currentEpisode)
		{
			case EpisodeCode.EP00:
				return new string[]{PermissionCode.Episode01_A, PermissionCode.Episode01_B};
			case EpisodeCode.EP01_A:
				throw new System.NotImplementedException();
			case EpisodeCode.EP01_B:
				return new string[]{PermissionCode.Episode02_A, PermissionCode.Episode02_B};
			case EpisodeCode.EP02_A:
				throw new System.NotImplementedException();
			default:
				return new string[]{currentEpisode.GetNextEpisodeCode().ToPermissionCode()};
		}
	}
	
	public static string[] GetProductPermissions(int seasonPassNum)
	{
		// Only season pass 1 has contents, the five permissions from EP01_A to EP03; any other
		// number returns an empty array.
		if(seasonPassNum == 1)
		{
			return new string[]{PermissionCode.Episode01_A, PermissionCode.Episode01_B, PermissionCode.Episode02_A, PermissionCode.Episode02_B, PermissionCode.Episode03};
		}
		
		return new string[0];
	}
	
	private static string GetProductPrice(string productId)
	{
		// No more IAP products, no prices to be had!
		return null;
	}
	
	/// <summary>
	/// Lists three episode pack ids, the first with the two-episode suffix, plus the id for season
	/// pass 1.
	/// </summary>
	public static string[] GetAllReleasedInAppProductCodes()
	{
	// Ships with removed products: Leave this list to the shipped versions
		return new string[]
		{
			GetProductId(EpisodeCode.EP00, 2),
			GetProductId(EpisodeCode.EP01_B),
			GetProductId(EpisodeCode.EP02_B),
			
			GetProductId(1)
		};
	}
}
