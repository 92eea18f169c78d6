// Plays the COM client: dotnet run --project example -- HOST PORT USER PASSWORD
using System;
using KSoOhabiBD;

KSoOhabi server = new KSoOhabi();
server.Set_Appserver(args[0], args[1]);
int result = server.ProgramLogin(new object[] { args[2], args[3] }, out object dataOut, out string error);
Console.WriteLine(result + " " + error);
Console.WriteLine(server.BuscarFechaServidor());
object parameters = DBNull.Value;
object ownerData = null;
object records = server.AS_GetRecords("clientes", -1, out int recsOut, 0, "select * from clientes", ref parameters, ref ownerData);
Console.WriteLine(string.Join(", ", (object[])records));
server.Dispose();
