// Stand-in for the app store console's in-app products for com.jalratra.priderix: the title, description and US price of each product ID the billing stand-in answers; sale products are cheaper than their regular ones.
using System.Collections.Generic;

namespace StandIns
{
	public static class PurchasingCatalog
	{
		public class Product
		{
			public string Title;
			public string Description;
			public float Price;

			public Product(string title, string description, float price)
			{
				Title = title;
				Description = description;
				Price = price;
			}
		}

		private const string Prefix = "com.jalratra.priderix.";

		/// <summary>
		/// Each price here is a fixed US dollar amount, while a real store gives each player a
		/// price in their own currency.
		/// </summary>
		public static readonly Dictionary<string, Product> Products = new Dictionary<string, Product>
		{
			{ Prefix + "ducks_100", new Product("Handful of Ducks", "100 rubber ducks.", 0.99f) },
			{ Prefix + "ducks_550", new Product("Bucket of Ducks", "550 rubber ducks.", 4.99f) },
			{ Prefix + "ducks_1200", new Product("Tub of Ducks", "1200 rubber ducks.", 9.99f) },
			{ Prefix + "starterpack", new Product("Starter Pack", "300 ducks, a Super Box and 2 Time Warps.", 4.99f) },
			{ Prefix + "starterpack_sale", new Product("Starter Pack", "300 ducks, a Super Box and 2 Time Warps.", 1.99f) },
			{ Prefix + "upsellpack", new Product("Bubble Bundle", "600 ducks, 3 Super Boxes and 3 Time Warps.", 9.99f) },
			{ Prefix + "upsellpack_sale", new Product("Bubble Bundle", "600 ducks, 3 Super Boxes and 3 Time Warps.", 4.99f) },
			{ Prefix + "dinopack", new Product("Dino Pack", "The Dinosaur Onesie for Roi and 100 ducks.", 2.99f) },
			{ Prefix + "duckybank", new Product("Ducky Bank", "Break the bank and keep every duck saved in it.", 2.99f) },
			{ Prefix + "duckybank_sale", new Product("Ducky Bank", "Break the bank and keep every duck saved in it.", 1.99f) },
			{ Prefix + "duckybank_appstoresale", new Product("Ducky Bank", "Break the bank and keep every duck saved in it.", 0.99f) },
		};
	}
}
