using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;

namespace ClienteVellanex
{
	public class UrlTemplates
	{
		public static string Server = "http://localhost:31008";
		public static string Login_Template = Server + "/login?product={0}&version={1}&description={2}";
		public static string Logout_Template = Server + "/logout?id={0}";
		public static string Symbols_Template = Server + "/getsymbols?id={0}&pattern={1}";
		public static string History_Template = Server + "/gethistory?id={0}&symbol={1}&from={2}&to={3}&size={4}&maxbars={5}";
		public static string Add_Order_Template = Server + "/rt_order_symb?id={0}&symbol={1}";
		public static string Remove_Order_Template = Server + "/rt_order_symb_remove?id={0}&symbol={1}";
		public static string Add_Mini_Template = Server + "/rt_mini_symb?id={0}&symbol={1}";
		public static string Remove_Mini_Template = Server + "/rt_mini_symb_remove?id={0}&symbol={1}";
		public static string Realtime_Template = Server + "/getrealtime?id={0}";
	}

	public class StartDatacenterHelper
	{
		public static string Login(WebClient client, string product, string version, string description)
		{
			try
			{
				// Any exception, including connection refused, is swallowed and mapped to an empty
				// string.
				string response = client.DownloadString(string.Format(UrlTemplates.Login_Template, product, version, description));
				return response;
			}
			catch
			{ }

			return string.Empty;
		}
		/*
		 *  Função que irá verificar se o Datacenter login está aberto;
		 *  Caso esteja irá abrir o login;
		 *  E irá puxar o path para startar o login no HKEY_CURRENT_USER do registro
		 *  CASO NÃO TENHA IMPLEMENTADO O INSTALADOR QUE COLOCA ESSE PATH
		 *  BASTA MUDAR O PATH SETADO NA FUNÇÃO
		 */
		private static void StartDataCenter()
		{
			Microsoft.Win32.RegistryKey reg = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Vellanex\DC");
			string exe_path = "";
			if (reg != null)
			{
				// Throws if the key exists but has no "path" value.
				exe_path = reg.GetValue("path").ToString();
				reg.Close();
			}

			//Tries to start the exe
			//It will not catch any Exception but the UrlTemplates must be called with try/catch
			//this function WILL NOT start the Datacenter in VISTA/WIN7 because they elevate the process in another session
			Process[] procs = Process.GetProcessesByName("DALLAREL");
			// Nothing is started when a process with this name already runs.
			if (procs.Length > 0) //already running
				return;

			// If the registry key is missing, exe_path stays empty and Process.Start throws.
			Process.Start(new ProcessStartInfo(exe_path)
			{
				WorkingDirectory = Path.GetDirectoryName(exe_path)
			});
			// Fixed delay so the process appears before the lookup below; WaitForInputIdle then
			// waits for its message loop.
			Thread.Sleep(2000); //wait for the exe to start
			procs = Process.GetProcessesByName("DALLAREL");
			if (procs.Length > 0)
				procs[0].WaitForInputIdle();
		}
	}

	public class Parser
	{
		#region ParseMinibook
		public static Minibook ParseMinibook(string minibook)
		{
			// The values use ',' as decimal separator, so "1,5" parses as 1.5. Parsing with the
			// current culture would misread them on en-US machines.
			System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("pt-BR", false);
			//We need this for Parsing single and ulong values
			//EN-US for Windows (-> and so .NET) has "." as decimal separator
			//pt-BR has "," and this, we definetly need

			MinibookType type = MinibookType.HistoryMinibook;
			//we will always specify the type, so we dont need to compare

			string[] splits;
			Minibook minis = new Minibook();


			#region "Discovering" type
			if (minibook.StartsWith("HM"))
				type = MinibookType.HistoryMinibook;

			else if (minibook.StartsWith("FM"))
				type = MinibookType.FullMinibook;

			else if (minibook.StartsWith("CM"))
				type = MinibookType.CompactMinibook;

			else
				return null;

			// Drops the two-letter type code plus the ';' after it, so splits[0] is the symbol and
			// splits[1] the status. A line shorter than three characters throws here.
			minibook = minibook.Remove(0, 3); //3 = type chars + a semicolon

			//i tested and string.Remove POSITION x,LENGTH y is actually a lot faster
			//than returning a substring
			#endregion


			splits = minibook.Split(';'); //using variable for performance

			//Symbol always comes on the beginning of a minibook string
			//next is the status
			minis.Items = new System.Collections.Generic.List<MinibookItem>();
			//this should give an average performance, but if given an idea about the number of items
			//we can increase peformance
			minis.Stock = splits[0].Trim();
			minis.Status = splits[1].Trim();
			minis.Type = type;

			for (int i = 2; i < splits.Length; i++)
			{
				string[] subsplit = splits[i].Split('=');
				// Segments without exactly one '=' are ignored, so trailing empty segments after a
				// final ';' are harmless.
				if (subsplit.Length != 2)
					continue;

				#region String representation of each item

				//order do minibook
				string order = subsplit[0];

				//remove da string cotações 
				//primeiro e ultimo caractere da string
				//que representam fechamento dos colchetes da 
				//lista de cotações

				//get rid of the left and right "braces"
				string raw = subsplit[1].Substring(1, subsplit[1].Length - 2);

				//parse da string cotações
				//grande banco de negócio para o ativo com o número de
				//ofertas de venda e o volume negociado

				//bigbunch of values splitted by columns :
				string[] cotacoes = raw.Split(':');

				#endregion

				#region MinibookItem creation
				MinibookItem m = new MinibookItem();
				// Outside the try, so a non-numeric order key throws out of the whole parse
				// instead of skipping the item.
				m.order = Convert.ToByte(order, ci);

				// Any bad or missing value among the six columns drops only this item. Because the
				// fields are set in order, a partially filled item is never added.
				try
				{
					m.BestAskPrice = Convert.ToSingle(cotacoes[0].Trim(), ci);
					m.NumberOfAsks = Convert.ToUInt32(cotacoes[1].Trim(), ci);
					m.TotalQuantityAsks = Convert.ToUInt64(cotacoes[2].Trim(), ci);

					m.BestBidPrice = Convert.ToSingle(cotacoes[3].Trim(), ci);
					m.NumberOfBids = Convert.ToUInt32(cotacoes[4].Trim(), ci);
					m.TotalQuantityBids = Convert.ToUInt64(cotacoes[5].Trim(), ci);

					minis.Items.Add(m);
				}
				catch
				{
					//jumps to next iteration
				}
				#endregion
			}

			//Order all items (prices come allways ascending so we sort the order), so the bids will pe placed upside down
			minis.Items.Sort(new Comparison<MinibookItem>((m1, m2) => {
				return m1.order.CompareTo(m2.order);
			}));

			return minis;
		}
		#endregion

		#region ParseTick
		/// <summary>
		/// Parseia um tick.
		/// </summary>
		/// <param name="tick">Tick retornado pelo servidor</param>
		public static Tick ParseTick(string tick)
		{
			System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("pt-BR", false);
			// necssário para converter singles e ulong
			//en-US em windows (e .NET) tem "." como separador decimal
			//pt-BR tem ","

			Tick t = new Tick();

			if (string.IsNullOrEmpty(tick))
				return null;

			// Fewer than two characters throws here, and fewer than three throws on the Remove
			// below. Only null and empty get the null result.
			string prefix = tick.Substring(0, 2);

			tick = tick.Remove(0, 3);  //3 = type chars + a semicolon
			string[] splits = tick.Split(';');

			DateTime dt;

			// FT and HT share one layout of at least 14 fields. A 15th field, when present, is the
			// status; otherwise Status keeps its default " ".
			if (prefix.Equals("FT") || prefix.Equals("HT"))
			{
				if (prefix.Equals("HT"))
					t.Type = TickType.HistoryTick;
				else
					t.Type = TickType.FullTick;

				t.Stock = splits[0].Trim();
				// Date and time arrive as separate fields and are joined before parsing with the
				// pt-BR culture, so a date like 01/02 is read day first.
				dt = DateTime.Parse(splits[1].Trim() + " " + splits[2].Trim(), ci);
				t.Timestamp = dt;
				t.PreviousClose = Convert.ToSingle(splits[3].Trim(), ci); //"." doesnt work in pt-BR, so we use the passed parameter
				t.Open = Convert.ToSingle(splits[4].Trim(), ci);
				t.High = Convert.ToSingle(splits[5].Trim(), ci);
				t.Low = Convert.ToSingle(splits[6].Trim(), ci);
				t.Last = Convert.ToSingle(splits[7].Trim(), ci);
				t.TradeVolume = Convert.ToUInt32(splits[8].Trim(), ci);
				t.TotalVolume = Convert.ToUInt64(splits[9].Trim(), ci);
				t.TradeFinancialVolume = Convert.ToSingle(splits[10].Trim(), ci);
				t.TotalFinancialVolume = Convert.ToSingle(splits[11].Trim(), ci);
				t.PreviousOrderNumber = Convert.ToUInt32(splits[12].Trim(), ci);
				t.OrderNumber = Convert.ToUInt32(splits[13].Trim(), ci);
				if (splits.Length == 15)
					t.Status = splits[14].Trim();
				return t;
			}
			else if (prefix.Equals("TS"))
			{
				t.Type = TickType.TimeStamp;
				// A timestamp line belongs to no symbol, so "." marks it.
				t.Stock = ".";
				dt = DateTime.Parse(splits[0].Trim() + " " + splits[1].Trim(), ci);
				t.Timestamp = dt;
				return t;
			}

			// Unknown prefixes, including the minibook codes, return null so the caller can try
			// the other parser.
			return null;
		}
		#endregion
	}

	#region Classes auxiliares para representar o tick e o minibook
	public class Tick
	{
		public TickType Type = TickType.TimeStamp;
		public string Stock;
		public DateTime Timestamp;
		public string Status = " ";
		public uint PreviousOrderNumber;
		public uint OrderNumber;
		public uint TradeVolume;
		public ulong TotalVolume;
		public float TradeFinancialVolume;
		public float TotalFinancialVolume;
		public float Open;
		public float High;
		public float Low;
		public float PreviousClose;
		public float Last;
	}

	public class Minibook
	{
		/// <summary>
		/// Tipo de minibook, pode ser FULL, COMPACTo ou HISTORY
		/// </summary>
		public MinibookType Type = MinibookType.FullMinibook;
		/// <summary>
		/// Nome da ação a qual o minibook pertence
		/// </summary>
		public string Stock;
		/// <summary>
		/// Itens de nível 2 do minibook (5 no nivel 3, 10 no nivel 4...)
		/// </summary>
		public System.Collections.Generic.List<MinibookItem> Items;
		/// <summary>
		/// Status
		/// </summary>
		public string Status;
	}

	public class MinibookItem
	{
		/// <summary>
		/// Order dessa linha do Mini-Livro
		/// </summary>
		public Byte order;
		/// <summary>
		/// Melhor Bid
		/// </summary>
		public float BestBidPrice;
		/// <summary>
		/// Número de Bids na Melhor fila de Bids
		/// </summary>
		public UInt32 NumberOfBids;
		/// <summary>
		/// Quantidade Total do lote de Bids na Melhor fila de Bids
		/// </summary>
		public UInt64 TotalQuantityBids;
		/// <summary>
		/// Melhor Ask
		/// </summary>
		public float BestAskPrice;
		/// <summary>
		/// Número de Asks na Melhor fila de Asks
		/// </summary>
		public UInt32 NumberOfAsks;
		/// <summary>
		/// Quantidade Total do lote de Asks na Melhor fila de Asks
		/// </summary>
		public UInt64 TotalQuantityAsks;
	}

	public enum TickType
	{
		FullTick,
		HistoryTick,
		TimeStamp
	}

	public enum MinibookType
	{
		FullMinibook,
		HistoryMinibook,
		CompactMinibook
	}
	#endregion

	class Program
	{
		static string LoginId = "";

		static void Main(string[] args)
		{
			// Allows more than the default two concurrent connections per host, since the realtime
			// stream stays open while other requests go to the same server.
			ServicePointManager.DefaultConnectionLimit = 64;

			//Need System.Net and System.Net.WebClient
			using (var webCli = new WebClient())
			{
				var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
				var guid = "Insira o guid do sei produto aqui";

				// Login returns an empty string on any failure, and an empty id aborts the sample.
				LoginId = StartDatacenterHelper.Login(webCli, guid, version, "Descrição do seu produto");

				if (string.IsNullOrEmpty(LoginId))
				{
					Console.WriteLine("Can't connect to datacenter, aborting sample.");
					Console.ReadLine();
					// Exit code 0 even though the sample could not run.
					Environment.Exit(0);
				}

				//Chama o template symbols com o ID que o Datacenter nos deu no Login
				var raw = webCli.DownloadData(string.Format(UrlTemplates.Symbols_Template, LoginId, "")); //Symbols
				string sym = HandleRaw(raw);
				Console.WriteLine(sym);

				//Chama o template gethistory com o ID, e os parametros informando o Ticker,
				//data (entre outros parametros)
				var rawHis = webCli.DownloadData(string.Format(UrlTemplates.History_Template, LoginId, "PETR4", "2008-01-01", "2008-02-28", "1440", "0")); //Historical
				string his = HandleRaw(rawHis);
				Console.WriteLine(his);
			}

			//Starta uma nova thread que irá consumir os dados do tempo real
			Thread realtimeT = new Thread(RealtimeLoop)
			{
				IsBackground = true,
				Name = "RealtimeThread"
			};
			// The first element is the login id and the rest are the tickers to subscribe.
			realtimeT.Start(new string[] { LoginId, "PETR4", "IBOV", "INDFUT", "DOLFUT" });

			Console.WriteLine("Digite fim para terminar:");

			// The end of the input ends the sample as fim does.
			while ((Console.ReadLine() ?? "fim").ToLower() != "fim") ;
			//this is considered baaad coding idea

			if (!string.IsNullOrEmpty(LoginId))
			{
				//Chama o template logout, e desloga o Datacenter
				using (var logout = new WebClient())
					logout.DownloadData(string.Format(UrlTemplates.Logout_Template, LoginId));

				Console.WriteLine("FIM!");
				Console.ReadLine();
			}
		}

		/*
		 *  Este Loop é o responsável por consumir o tempo real do DataCenter.
		 *  Chamamos o template Realtime passando o parametro Id com o ID que o login nos deu,
		 *  Ele habilita o tempo real, os símbolos tem que ser habilitados pelos mesmos, 
		 *  com chamadas aos templates Add_Order_Template e Add_Mini_Template
		 */
		static void RealtimeLoop(object p)
		{
			using (var webCli = new WebClient())
			{
				string[] props = (string[])p;
				using (Stream str = webCli.OpenRead(string.Format(UrlTemplates.Realtime_Template, props[0])))
				using (StreamReader sr = new StreamReader(str))
				{
					// Subscriptions are added only after the realtime stream is opened with the
					// same id.
					for (int i = 1; i < props.Length; i++)
					{
						string adds = string.Format(UrlTemplates.Add_Order_Template, props[0], props[i]); //For tick-by-tick
						Console.WriteLine(webCli.DownloadString(adds));
						string addmini = string.Format(UrlTemplates.Add_Mini_Template, props[0], props[i]);  //For Minibooks
						Console.WriteLine(webCli.DownloadString(addmini));
					}

					// Always true on the running thread, so this loop only ends through an
					// exception, the end of the stream or process exit. Being a background thread,
					// it is torn down when Main returns.
					while (Thread.CurrentThread.IsAlive)
					{
						string raw = sr.ReadLine();
						// ReadLine returns null at end of stream: the data center has ended the
						// session, so its subscriptions are gone and the thread ends.
						if (raw == null)
							return;
						if (string.IsNullOrEmpty(raw))
							continue; //Idle, no data from DC, probably market doesn't have traded anything

						// Every line goes through both parsers, and each returns null for the
						// other's prefixes. A malformed tick line still throws and ends the
						// thread.
						Tick t = Parser.ParseTick(raw);
						if (t != null)
							Console.WriteLine("Negócio para " + t.Stock);

						Minibook m = Parser.ParseMinibook(raw);
						if (m != null)
							Console.WriteLine("Mini-livro para " + m.Stock);
					}


					// Only order subscriptions are removed here, not the minibook ones.
					for (int i = 1; i < props.Length; i++)
					{
						string remo = string.Format(UrlTemplates.Remove_Order_Template, props[0], props[i]); //For tick-by-tick
						webCli.DownloadString(remo);
					}
				}
			}
		}

		private static string HandleRaw(byte[] data)
		{
			// ASCII turns any byte above 127 into '?'.
			return Encoding.ASCII.GetString(data);
		}
	}
}
