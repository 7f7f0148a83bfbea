// Stand-in for the KK web service (SOAP 1.1, urn:server.uni): only the four operations the plug-in
// calls. Its state is a folder: employees/<extId>.xml and projects/<extId>.xml hold the last payload
// received, deviations/<AvvikId>.xml each hold one <DeviationModel> registered in KK, and
// DeviationReceived moves one to received/<AvvikId>.xml.
// Start: dotnet KKService.dll --urls https://localhost:PORT --state DIR --user NAME --password WORD
//        --Kestrel:Certificates:Default:Path cert.pem --Kestrel:Certificates:Default:KeyPath key.pem
using System.Xml.Linq;

var app = WebApplication.CreateBuilder(args).Build();
string state = app.Configuration["state"], user = app.Configuration["user"], password = app.Configuration["password"];
XNamespace ns = "urn:server.uni", soap = "http://schemas.xmlsoap.org/soap/envelope/";
string Folder(string name) => Directory.CreateDirectory(Path.Combine(state, name)).FullName;

app.MapPost("/{**path}", async (HttpRequest request) =>
{
    var envelope = await XDocument.LoadAsync(request.Body, LoadOptions.None, default);
    XElement call = envelope.Root.Element(soap + "Body").Elements().First();
    string op = call.Name.LocalName;
    string Arg(string name) => call.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;

    string resultName = op == "GetAllDeviations" ? "GetDeviationsResult" : op + "Result";
    object result;
    if (Arg("username") != user || Arg("password") != password)
        result = "False: wrong username or password";
    else if (op == "UpdateEmployee" || op == "UpdateProject")
        result = Store(op == "UpdateEmployee" ? "employees" : "projects", Arg("xml"));
    else if (op == "GetAllDeviations")
        result = Directory.GetFiles(Folder("deviations"), "*.xml").Select(f => InNamespace(XElement.Load(f))).ToArray();
    else if (op == "DeviationReceived")
        result = Receive(Arg("avvikId"));
    else
        return Results.NotFound();

    var response = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap.NamespaceName),
        new XElement(soap + "Body", new XElement(ns + (op + "Response"), new XElement(ns + resultName, result))));
    return Results.Content(response.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
});

app.Run();

string Store(string folder, string xml)
{
    XElement payload;
    try
    {
        payload = XElement.Parse(xml.TrimStart('\uFEFF'));
    }
    catch (Exception e)
    {
        return "False: " + e.Message;
    }
    string extId = payload.Element("extId")?.Value.Trim();
    if (string.IsNullOrEmpty(extId))
        return "False: no extId";
    payload.Save(Path.Combine(Folder(folder), extId + ".xml"));
    return "True";
}

string Receive(string avvikId)
{
    string file = Path.Combine(Folder("deviations"), avvikId + ".xml");
    if (!int.TryParse(avvikId, out _) || !File.Exists(file))
        return "False: no deviation " + avvikId;
    File.Move(file, Path.Combine(Folder("received"), avvikId + ".xml"), true);
    return "True";
}

XElement InNamespace(XElement element)
{
    foreach (var e in element.DescendantsAndSelf())
        e.Name = ns + e.Name.LocalName;
    return element;
}
