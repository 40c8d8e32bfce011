// Stand-in do serviço web NFS-e da Tallano (SOAP, ABRASF 2.04), que não pode ser usado aqui:
// um servidor HttpListener que responde ao que proxy_tallano.NfseWS envia, com as NFS-e em memória.
// Início: mono tallano_ws.exe [prefixo], por padrão http://127.0.0.1:8085/nfsews/
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace tallano_ws
{
    public class ServidorTallano
    {
        private static readonly XNamespace ABRASF = "http://www.abrasf.org.br/nfse.xsd";
        private static readonly XNamespace SOAP = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace WS = "http://nfse.abrasf.org.br";

        private class Nota
        {
            public string Prestador;
            public string Rps;
            public long Numero;
            public XElement CompNfse;
            public bool Cancelada;
        }

        private readonly HttpListener ouvinte = new HttpListener();
        private readonly List<Nota> notas = new List<Nota>();
        private int protocolos = 0;

        public ServidorTallano(string prefixo)
        {
            Url = prefixo;
            ouvinte.Prefixes.Add(prefixo);
        }

        public string Url { get; private set; }

        public static void Main(string[] args)
        {
            ServidorTallano servidor = new ServidorTallano(args.Length > 0 ? args[0] : "http://127.0.0.1:8085/nfsews/");
            servidor.Iniciar();
            Console.WriteLine("Stand-in do serviço NFS-e Tallano em " + servidor.Url + " (Ctrl+C para parar)");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Iniciar()
        {
            ouvinte.Start();
            new Thread(Atender) { IsBackground = true }.Start();
        }

        public void Parar()
        {
            ouvinte.Close();
        }

        private void Atender()
        {
            while (true)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = ouvinte.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                XElement resposta;
                try
                {
                    string corpo = new StreamReader(contexto.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    XElement operacao = XDocument.Parse(corpo).Root.Element(SOAP + "Body").Elements().First();
                    XElement dados = XDocument.Parse(operacao.Element("nfseDadosMsg").Value.Trim()).Root;
                    XElement saida;
                    lock (notas)
                    {
                        saida = Responder(operacao.Name.LocalName, dados);
                    }
                    resposta = new XElement(WS + (operacao.Name.LocalName + "Response"),
                        new XElement("outputXML", saida.ToString(SaveOptions.DisableFormatting)));
                }
                catch (Exception ex)
                {
                    contexto.Response.StatusCode = 500;
                    resposta = new XElement(SOAP + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message));
                }

                byte[] bytes = Encoding.UTF8.GetBytes(new XElement(SOAP + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", SOAP),
                    new XElement(SOAP + "Body", resposta)).ToString(SaveOptions.DisableFormatting));
                contexto.Response.ContentType = "text/xml; charset=utf-8";
                contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
                contexto.Response.Close();
            }
        }

        private XElement Responder(string operacao, XElement dados)
        {
            switch (operacao)
            {
                case "RecepcionarLoteRpsSincrono":
                    return RecepcionarLoteRps(dados);
                case "ConsultarNfseFaixa":
                    return ConsultarNfseFaixa(dados);
                case "CancelarNfse":
                    return CancelarNfse(dados);
                default:
                    throw new InvalidOperationException("Operação desconhecida: " + operacao);
            }
        }

        private XElement RecepcionarLoteRps(XElement dados)
        {
            XElement lote = dados.Element(ABRASF + "LoteRps");
            string prestador = CpfCnpj(lote.Element(ABRASF + "Prestador"));
            List<XElement> listaRps = lote.Element(ABRASF + "ListaRps").Elements(ABRASF + "Rps").ToList();

            List<XElement> erros = new List<XElement>();
            if ((int)lote.Element(ABRASF + "QuantidadeRps") != listaRps.Count)
            {
                erros.Add(Mensagem("E01", "QuantidadeRps difere do número de RPS do lote (" + listaRps.Count + ")", "Informe em QuantidadeRps o número de RPS enviados"));
            }
            foreach (XElement rps in listaRps)
            {
                if (notas.Any(n => n.Prestador == prestador && n.Rps == NumeroRps(rps)))
                {
                    erros.Add(Mensagem("E10", "RPS " + NumeroRps(rps) + " já enviado para este prestador", "Envie um RPS com número ainda não usado"));
                }
            }
            if (erros.Count > 0)
            {
                return new XElement(ABRASF + "EnviarLoteRpsSincronoResposta", new XElement(ABRASF + "ListaMensagemRetorno", erros));
            }

            XElement listaNfse = new XElement(ABRASF + "ListaNfse");
            foreach (XElement rps in listaRps)
            {
                long numero = notas.Where(n => n.Prestador == prestador).Select(n => n.Numero).DefaultIfEmpty(0).Max() + 1;
                XElement compNfse = new XElement(ABRASF + "CompNfse", new XElement(ABRASF + "Nfse", new XElement(ABRASF + "InfNfse",
                    new XElement(ABRASF + "Numero", numero),
                    new XElement(ABRASF + "CodigoVerificacao", (numero * 2654435761L % 4294967296L).ToString("X8")),
                    new XElement(ABRASF + "DataEmissao", Agora()),
                    new XElement(ABRASF + "DeclaracaoPrestacaoServico", rps.Elements()))));
                notas.Add(new Nota { Prestador = prestador, Rps = NumeroRps(rps), Numero = numero, CompNfse = compNfse });
                listaNfse.Add(compNfse);
            }

            protocolos++;
            return new XElement(ABRASF + "EnviarLoteRpsSincronoResposta",
                new XElement(ABRASF + "NumeroLote", (string)lote.Element(ABRASF + "NumeroLote")),
                new XElement(ABRASF + "DataRecebimento", Agora()),
                new XElement(ABRASF + "Protocolo", protocolos),
                listaNfse);
        }

        private XElement ConsultarNfseFaixa(XElement dados)
        {
            string prestador = CpfCnpj(dados.Element(ABRASF + "Prestador"));
            XElement faixa = dados.Element(ABRASF + "Faixa");
            long inicial = (long)faixa.Element(ABRASF + "NumeroNfseInicial");
            long final = (long)faixa.Element(ABRASF + "NumeroNfseFinal");

            List<XElement> achadas = notas.Where(n => n.Prestador == prestador && n.Numero >= inicial && n.Numero <= final).Select(n => n.CompNfse).ToList();
            if (achadas.Count == 0)
            {
                return new XElement(ABRASF + "ConsultarNfseFaixaResposta", new XElement(ABRASF + "ListaMensagemRetorno",
                    Mensagem("E20", "Nenhuma NFS-e de " + inicial + " a " + final + " para este prestador", "Verifique a faixa informada")));
            }
            return new XElement(ABRASF + "ConsultarNfseFaixaResposta", new XElement(ABRASF + "ListaNfse", achadas));
        }

        private XElement CancelarNfse(XElement dados)
        {
            XElement identificacao = dados.Descendants(ABRASF + "IdentificacaoNfse").First();
            string prestador = CpfCnpj(identificacao);
            long numero = (long)identificacao.Element(ABRASF + "Numero");

            Nota nota = notas.FirstOrDefault(n => n.Prestador == prestador && n.Numero == numero);
            if (nota == null || nota.Cancelada)
            {
                return new XElement(ABRASF + "CancelarNfseResposta", new XElement(ABRASF + "ListaMensagemRetorno",
                    Mensagem("E30", "NFS-e " + numero + (nota == null ? " não emitida" : " já cancelada") + " para este prestador", "Verifique o número da NFS-e")));
            }

            nota.Cancelada = true;
            return new XElement(ABRASF + "CancelarNfseResposta", new XElement(ABRASF + "RetCancelamento",
                new XElement(ABRASF + "NfseCancelamento", new XElement(ABRASF + "Confirmacao",
                    new XElement(ABRASF + "Pedido", dados.Element(ABRASF + "Pedido").Elements()),
                    new XElement(ABRASF + "DataHora", Agora())))));
        }

        private static string CpfCnpj(XElement pai)
        {
            return pai.Element(ABRASF + "CpfCnpj").Elements().First().Value;
        }

        private static string NumeroRps(XElement rps)
        {
            return rps.Descendants(ABRASF + "IdentificacaoRps").First().Element(ABRASF + "Numero").Value;
        }

        private static XElement Mensagem(string codigo, string mensagem, string correcao)
        {
            return new XElement(ABRASF + "MensagemRetorno", new XElement(ABRASF + "Codigo", codigo),
                new XElement(ABRASF + "Mensagem", mensagem), new XElement(ABRASF + "Correcao", correcao));
        }

        private static string Agora()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        }
    }
}
