/*
 * Packs a three-byte command identifier into one number and back: the three byte fields are the
 * parts, and CIdAsLong places them at bits 16–23, 8–15 and 0–7. Conversion to and from
 * eCommandName goes through that packed number, while equality, the == and != operators, hashing
 * and ToString all work on the same three bytes.
 */
using System.Runtime.CompilerServices;

namespace norriNia.Command
{
    [System.Serializable]
    public class CId
    {
        public byte Cmd1;//Parametr ten określa typ dane w odpowiedzi CMD_RD_CIDn
        public byte Cmd2;//Parametr ten opisuje wielość danych zwracanych w odpowiedzi CMD_RD_CIDn:
        public byte Cmd3;//Parametr ten opisuje liczbę wersji danych charakteryzowanego parametru.

        public CId()
        {
        }
        public CId(byte Cmd1, byte Cmd2, byte Cmd3)
        {
            this.Cmd1 = Cmd1;
            this.Cmd2 = Cmd2;
            this.Cmd3 = Cmd3;
        }

        public static CId FromCmdName(eCommandName CommandName)
        {
            // The enum value must hold the three bytes in the same packed layout for the
            // conversion to round-trip.
            return new CId() { CIdAsLong = (long)CommandName };
        }

        public long CIdAsLong
        {
            get
            {
                // Example: Cmd1 0x01, Cmd2 0x02 and Cmd3 0x03 give 0x010203, which is 66051.
                return (Cmd1 << 16) | (Cmd2 << 8) | Cmd3;
            }
            set
            {
                // Only the low 24 bits of the value are kept; any higher bits are dropped by the
                // masks.
                Cmd1 = (byte)((value >> 16) & 0xFF);
                Cmd2 = (byte)((value >> 8) & 0xFF);
                Cmd3 = (byte)(value & 0xFF);
            }
        }
        public override string ToString()
        {
            return Cmd1.ToString("x2") + ":" + Cmd2.ToString("x2") + ":" + Cmd3.ToString("x2");
        }
        public override int GetHashCode()
        {
            return (int)CIdAsLong;
        }
        public override bool Equals(object obj)
        {
            return (Cmd1.Equals(((CId)obj).Cmd1) && Cmd2.Equals(((CId)obj).Cmd2) && Cmd3.Equals(((CId)obj).Cmd3));
        }
        public static bool operator ==(CId cid1, CId cid2)
        {
            // Two null references are equal; a null and a non-null are not.
            if ((object)cid1 == null || (object)cid2 == null) return (object)cid1 == (object)cid2;
            return (cid1.Cmd1 == cid2.Cmd1) && (cid1.Cmd2 == cid2.Cmd2) && (cid1.Cmd3 == cid2.Cmd3);
        }
        public static bool operator !=(CId cid1, CId cid2)
        {
            if ((object)cid1 == null || (object)cid2 == null) return (object)cid1 != (object)cid2;
            return (cid1.Cmd1 != cid2.Cmd1) || (cid1.Cmd2 != cid2.Cmd2) || (cid1.Cmd3 != cid2.Cmd3);
        }

        public eCommandName GetCommandName()
        {
            return (eCommandName)this.CIdAsLong;
        }


    }
}
