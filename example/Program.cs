// Opens an image file as evidence, prints its tree, the entries a filter matches, what its
// archives hold and the text of its documents and images.
using VALMELOR.Logical;
using VALMELOR.Logical.BoolExpr;
using VALMELOR.Logical.Extensions;
using VALMELOR.Logical.Native;
using VALMELOR.Logical.Ocr;

// Without an image path the usage text goes to standard error and the program exits with code 1.
if (args.Length < 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <image file> [filter expression]");
    return 1;
}
BooleanExpression? filter = null;
try
{
    // The filter is parsed only when a second argument is given, and before the image is opened,
    // so a bad expression exits with code 1 without touching the image.
    if (args.Length > 1)
        filter = new AstBuilder(args[1]).Build();
}
catch (InvalidBoolExprException e)
{
    Console.Error.WriteLine($"invalid filter expression: {e.Message}");
    return 1;
}

var handle = SafeLogical.SaDeviceCreateByImageFiles(new List<string> { args[0] }, 1, 0, Path.GetFileName(args[0]));
var device = (NativeDevice)NativeEntryFactory.GetOrCreate(handle);
if (!device.Open())
{
    Console.Error.WriteLine($"{args[0]} cannot be opened");
    return 1;
}
var root = NativeFSRoot.New();
root.AddDevice(device);
// The progress object is disposed once Mount returns, which destroys its native handle.
using (var prog = new ProgressWithCancel())
    device.Mount(prog);

Console.WriteLine("Tree:");
Print(root);

if (filter != null)
{
    Console.WriteLine($"Matches of {args[1]}:");
    foreach (var e in root.Enumerate().Where(filter.Eval))
        Console.WriteLine($"  {e.Name}");
}

var temp = Directory.CreateTempSubdirectory();
var cd = new CompoundData(Path.Combine(temp.FullName, "compound.bin"));
var ocr = OcrEngine.InitModels(true);
// A compressed file whose Unpack gives no entry falls through to the text branch when it is also a
// document or an image.
foreach (var file in root.Enumerate().OfType<IFile>().ToList())
{
    if (file.IsCompressed() && file.Unpack(cd) is IEntry unpacked)
    {
        Console.WriteLine($"{file.Name} holds:");
        Print(unpacked);
    }
    else if ((file.IsCommonDoc() || file.IsImage()) && file.GetText(cd, ocr) is IFile text)
    {
        Console.WriteLine($"Text of {file.Name}:");
        // The text file's bytes are decoded as UTF-16 little-endian.
        Console.WriteLine(System.Text.Encoding.Unicode.GetString(text.ReadAllBytes()));
    }
}
// Deletes the temporary directory recursively, with compound.bin inside it.
temp.Delete(true);
return 0;

static void Print(IEntry top)
{
    foreach (var e in top.Enumerate())
        Console.WriteLine($"{new string(' ', 2 * Depth(e, top))}{e.Name} ({e.ItemLength} bytes)");
}

// Assumes e lies below top: direct children get depth 1, so a grandchild gets depth 2 and is
// indented 4 spaces.
static int Depth(IEntry e, IEntry top) => e.Parent == top ? 1 : 1 + Depth(e.Parent, top);
