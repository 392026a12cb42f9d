/*
 * Command-line demo that builds one Shield for the provider named in the first argument. For each
 * remaining argument it prints a Lock/UnLock round trip and a CriptLess/DecriptLess round trip. It
 * then serializes the whole text array with encryption on and prints it restored.
 */
using System;
using System.Linq;

namespace Velvora.Hurdle.NetStandard.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // A provider name and at least one text are both required; otherwise usage is printed
            // and exit code 1 returned.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: dotnet run --project example -- <Rijndael|Rc2|Des|TripleDes> <text> [text...]");
                return 1;
            }

            // Provider matching ignores case, so "des" works; an unknown name makes Enum.Parse
            // throw.
            var shield = new Shield((CryptProvider)Enum.Parse(typeof(CryptProvider), args[0], true));
            var texts = args.Skip(1).ToArray();

            foreach (var text in texts)
            {
                var locked = shield.Lock(text);
                var encoded = shield.CriptLess(text);

                Console.WriteLine($"Lock: {locked}");
                Console.WriteLine($"UnLock: {shield.UnLock(locked)}");
                Console.WriteLine($"CriptLess: {encoded}");
                Console.WriteLine($"DecriptLess: {shield.DecriptLess(encoded)}");
            }

            var objectString = shield.ObjectToString(texts, true);

            Console.WriteLine($"ObjectToString: {objectString}");
            // StringToObject returns an object; this cast holds because a string array was
            // serialized.
            Console.WriteLine($"StringToObject: {string.Join(" | ", (string[])shield.StringToObject(objectString))}");
            return 0;
        }
    }
}
