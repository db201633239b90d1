using System;
using ValriZo;

// A card test as a test bench runs it: open the log viewer, find the reader, power the card,
// ask it for a challenge, encrypt the challenge with SM4, log it, and take the card out.
class Program
{
    static void Main()
    {
        const string Key = "0123456789ABCDEFFEDCBA9876543210";
        Console.WriteLine("Viewer: " + Log.LogFrame_Start());
        Console.WriteLine("Reader: " + PCSC.Connect());
        Console.WriteLine("ATR: " + PCSC.insert());
        string challenge = PCSC.scl("0084000008", "9000");
        Console.WriteLine("Challenge: " + challenge + " " + PCSC.gState);
        string cipher = SM4.SM4_DataEnc(challenge, Key);
        Log.printLine("SM4 of the challenge: " + cipher, "purple");
        Console.WriteLine("SM4 of the challenge: " + cipher);
        PCSC.eject();
    }
}
