/*
 * Lists the animation modes a lightning bolt can use.
 */
namespace DigitalRuby.LightningBolt{
	public enum LightningBoltAnimationMode {
		None,
		Random,
		Loop,
		PingPong
	}
}
