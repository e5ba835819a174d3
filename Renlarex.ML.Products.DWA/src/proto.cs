/*
 * Builds fixed five-byte command packets: four ASCII bytes that pick a command and target, then a
 * checksum byte from CRC. GetBytes returns null when a channel number is out of range or the
 * function is not one it handles.
 */
namespace Renlarex.ML.Products.DWA
{
	public static class Proto
	{
		public enum Function
		{
			OneOn,
			OneOff,
			AllOn,
			AllOff,
			BuzzOn,
			BuzzOff,
			Status,
			Version
		}

		public static byte CRC(byte[] buf,int start,int length)
		{
			byte ck=0;
			for(int i=0;i<length;i++)ck+=buf[start+i];
			return (byte)(256-ck);
		}

		public static byte CRC(char[] buf,int start,int length)
		{
			char ck='\0';
			for(int i=0;i<length;i++)ck+=buf[start+i];
			return (byte)(ck);
		}

		public static byte[] GetBytes(Function Func,byte No)
		{
			byte []packet=new byte[5];
			switch(Func)
			{
			case Function.AllOn:
			case Function.AllOff:
				packet[0]=(byte)'O';
				if(Func==Function.AllOn)packet[1]=(byte)'N';else packet[1]=(byte)'F';
				packet[2]=(byte)'*';
				packet[3]=(byte)'*';
				break;
			case Function.OneOn:
			case Function.OneOff:
				if(No<1 || No>15)return null;
				packet[0]=(byte)'O';
				if(Func==Function.OneOn)packet[1]=(byte)'N';else packet[1]=(byte)'F';
				// Sets the channel as two ASCII decimal digits; for 12 this gives '1' then '2'.
				packet[2]=(byte)((No/10) | 0x30);
				packet[3]=(byte)((No%10) | 0x30);
				break;
			case Function.BuzzOn:
			case Function.BuzzOff:
				packet[0]=(byte)'O';
				if(Func==Function.BuzzOn)packet[1]=(byte)'N';else packet[1]=(byte)'F';
				packet[2]=(byte)'A';
				packet[3]=(byte)'L';
				break;
			case Function.Status:
				packet[0]=(byte)'S';
				packet[1]=(byte)'T';
				packet[2]=(byte)'A';
				packet[3]=(byte)'?';
				break;
			case Function.Version:
				packet[0]=(byte)'V';
				packet[1]=(byte)'E';
				packet[2]=(byte)'R';
				packet[3]=(byte)'?';
				break;
			default:
				return null;
			}
			// packet[4] is still zero, so summing all five bytes equals summing the first four.
			packet[4]=CRC(packet,0,packet.Length);
			return packet;
		}
	}
}
