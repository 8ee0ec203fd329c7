/*
 * Holds a byte table id and a ushort section length, both left at zero by the constructor.
 */
namespace BRITEVEX.TsParser
{
	public class TsProgramSpecificInformation
	{
		//
		// Fields
		//
		private byte _tableId;
		private ushort _sectionLength;

		#region ctor
		public TsProgramSpecificInformation()
		{
		}
		#endregion
	}
}
