// Placeholder: the stage scenes "01 Dojo" and "02 Forest" are written later.
public static class Stages {
	public static void BuildDojo () {
	}

	public static void BuildForest () {
	}
}
