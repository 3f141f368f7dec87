// Placeholder: the scenes "Item Shop", "About", "Gold Shop" and "birdFight" are written later.
public static class Extras {
	public static void BuildItemShop () {
	}

	public static void BuildAbout () {
	}

	public static void BuildGoldShop () {
	}

	public static void BuildBirdFight () {
	}
}
