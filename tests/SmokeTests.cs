using Xunit;
public class SmokeTests {
	[Fact]
	public void ContentLoads () {
		TestWorld.Fresh();
		ContentModel cm = TestWorld.LoadContent();
		Assert.NotEmpty(cm.actions);
	}
}
