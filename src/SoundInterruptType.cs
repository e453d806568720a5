/// <summary>
/// Four sound interrupt policies, numbered 0 to 3 starting with DontCare.
/// </summary>
public enum SoundInterruptType
{
	DontCare, 
	Interrupt, 
	DontInterrupt, 
	DontInterruptButInterruptOthers
}
