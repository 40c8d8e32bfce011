/*
 * Converts NFS-e requests and replies between the generic nfsetipos model and the sn
 * (nfse_tallano) schema types, and answers some consults from files stored under the working
 * directory. On a batch send, ConverteProtocolo writes controle/<protocol> holding the batch
 * number. ConverteEnviarLoteRpsEnvioSincrono writes controle/<cnpj>.<batch> with one key line per
 * RPS. The lot and RPS consults call no service: they read control files and rebuild the response
 * XML by string concatenation. BeltaroConsultarNfse is the method that calls the generated proxy,
 * serializing and deserializing typed objects. A consult therefore finds data only after it has
 * been stored under the same working directory.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using nfsecomum;
using st = nfsetipos;
using sn = nfse_tallano;
using proxy = proxy_tallano;
using Funcoes;
using System.Net.Security;
using System.Security;

namespace plugins
{
    public partial class plugin_tallano : IPluginSolucao
    {

        /// <summary>
        /// Returned to callers of Versao through its ref parameter. VERSAO, by contrast, is only
        /// appended to log lines.
        /// </summary>
        private const string VERSAONOVA = "2";
        private const string VERSAO = "v2 25/01/2023";
        private const string NAMESPACE = "http://www.abrasf.org.br/nfse.xsd";
        private const string PLUGIN = "plugin_tallano";
        /// <summary>
        /// ABRASF header document for version 2.04, passed as the first argument of the
        /// ConsultarNfseFaixa proxy call in BeltaroConsultarNfse. Transmite embeds its own, similar
        /// header text inside a CDATA block and does not use this constant.
        /// </summary>
        private const String CABECALHO = "<cabecalho versao=\"2.04\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                    "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><versaoDados>2.04" +
		  "</versaoDados></cabecalho>";

        /// <summary>
        /// Writes VERSAONOVA into the ref parameter. Whatever value the caller passed in is
        /// overwritten.
        /// </summary>
        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Fills both URL slots by reference. The first is always set to an empty string and the
        /// second to a fixed endpoint, so a caller that reads the first slot gets no address from
        /// this plugin.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "";
            homologacao = "https://homologacao.tallano.com.br/nfsews/NfseWS";
        }


        /// <summary>
        /// Normalizes an NFS-e number string to its integer text. If the input is longer than 11
        /// characters after trimming, its first four characters are dropped before parsing:
        /// "999900000123" (12 chars) becomes "00000123", then 123 through long.Parse, then "123".
        /// Shorter inputs are parsed whole, so "000045" gives "45", and an empty string yields "0".
        /// The final Int32.Parse requires the value to fit in an int. Non-digit characters make
        /// either parse throw FormatException.
        /// </summary>
        public string retornaNumeroNfse(string numeroNfse)
        {
            int retorno = 0;

            if (numeroNfse.Trim().Length > 11)
            {
                numeroNfse = long.Parse(numeroNfse.Substring(4)).ToString();
            }

            // The empty-string test leaves retorno at 0, so blank input maps to "0" and does not
            // reach Int32.Parse.
            if (numeroNfse != null && numeroNfse != "")
            {
                retorno = Int32.Parse(numeroNfse);
            }

            return retorno.ToString();
        }

        /// <summary>
        /// Callback with the RemoteCertificateValidationCallback shape. It logs the server
        /// certificate's name and accepts the connection only when the SSL stack reported no policy
        /// errors. A name mismatch, an untrusted chain or a missing certificate each make it return
        /// false.
        /// </summary>
        private static bool ValidaCertificado(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            nfsecomum.Log.WriteLine("Validando certificado: " + certificate.GetName());
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Sends a batch of RPS and returns ABRASF-style EnviarLoteRpsResposta XML in resposta. The
        /// synchronous send leaves the raw service reply in resposta. The string overload of
        /// ConverteEnviarLoteRpsResposta then rewrites it: it either lists the service's messages
        /// or records the protocol in the control folder for later lot consults.
        /// </summary>
        public void BeltaroEnviarLoteRps(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_tallano BeltaroEnviarLoteRps " + VERSAO);
            // The reply left in resposta must be XML text, because the conversion on the next line
            // loads it with XmlDocument.LoadXml.
            BeltaroEnviarLoteRpsSincrono(envio, url, certificado, 1, 1, ref resposta);

            // The batch number echoed in NumeroLote and stored under the protocol's file name is
            // taken from the request, not from the reply.
            resposta = ConverteEnviarLoteRpsResposta(resposta, envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote);
        }

        /// <summary>
        /// Answers a lot consult from files on disk instead of the web service; url and certificado
        /// are not used on this path. A protocol without a dot is treated as one issued by the
        /// service. The file controle/&lt;protocol&gt; yields the batch number, and
        /// controle/&lt;cnpj&gt;.&lt;batch&gt; yields the stored XML that
        /// ConverteConsultarLoteRpsRespostaOrig turns into the response. A protocol containing a
        /// dot is looked up under the lotes folder instead. A missing file produces a code 99
        /// message list, not an exception.
        /// </summary>
        public void BeltaroConsultarLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_tallano BeltaroConsultarLoteRps " + VERSAO);

            string controle = "";
            string pasta = "controle";
            string respostaCons = "";
            string respostaConsultaLote = "";

            // The dot is what separates the two protocol forms. A null Protocolo throws on this
            // Contains call.
            if (!envio.ConsultarLoteRpsEnvio.Protocolo.Contains("."))
            {
                if (!Directory.Exists(pasta))
                {
                    pasta = "controle";
                }

                StreamReader fs;
                try
                {
                    // CaminhoNaPasta throws when the protocol text would resolve outside the
                    // folder. That exception lands in the same catch as a missing file and gets
                    // the same "not found" message.
                    fs = new StreamReader(CaminhoNaPasta(pasta, envio.ConsultarLoteRpsEnvio.Protocolo));
                    // Only the first line is read, because ConverteProtocolo writes the batch
                    // number as that file's single line.
                    controle = fs.ReadLine();
                    fs.Close();
                }
                catch
                {
                    // The error reply uses code 99 and has no Situacao element. Its root carries
                    // the ABRASF namespace so callers can parse it like a service answer.
                    respostaCons = "<ListaMensagemRetorno><MensagemRetorno><Codigo>99</Codigo><Mensagem>Arquivo " + envio.ConsultarLoteRpsEnvio.Protocolo + " não encontrado na pasta controle!</Mensagem><Correcao>Verifique mensagem retornada</Correcao></MensagemRetorno></ListaMensagemRetorno>";
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + respostaCons + "</ConsultarLoteRpsResposta>";
                    return;
                }

                // The lot key has the form <cnpj>.<batch>: batch "15" for prestador document
                // <cnpj> gives "<cnpj>.15". It must match the name under which the lot's data was
                // stored.
                string numLote = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item + "." + controle;
                // A subfolder named after the key is tried first. When that directory does not
                // exist, the file is looked up directly in controle, so both layouts are found.
                pasta = "controle" + "\\" + numLote;

                if (!Directory.Exists(pasta))
                {
                    pasta = "controle";
                }

                try
                {
                    // ReadToEnd keeps the whole stored document, unlike the single-line read of
                    // the protocol file above.
                    fs = new StreamReader(CaminhoNaPasta(pasta, numLote));
                    respostaConsultaLote = fs.ReadToEnd();
                    fs.Close();
                }
                catch
                {
                    respostaCons = "<ListaMensagemRetorno><MensagemRetorno><Codigo>99</Codigo><Mensagem>Arquivo " + numLote + " não encontrado na pasta controle!</Mensagem><Correcao>Verifique mensagem retornada</Correcao></MensagemRetorno></ListaMensagemRetorno>";
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + respostaCons + "</ConsultarLoteRpsResposta>";
                    return;
                }

                // Only this exact declaration text is removed. A declaration written with other
                // quoting or attributes stays in the string passed on.
                respostaConsultaLote = respostaConsultaLote.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>", "");
                // envio is passed along, but the conversion builds its answer only from the stored
                // XML.
                resposta = ConverteConsultarLoteRpsRespostaOrig(respostaConsultaLote, envio);
                Log.WriteLine("RESPOSTA convertida\r\n" + resposta);
            }
            else
            {
                // A dotted protocol returns the first line of lotes/<cnpj>.<protocol> verbatim. If
                // that file cannot be read, a Situacao 3 error document is returned instead.
                resposta = LeArquivoConsultarloteRpsResposta(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, envio.ConsultarLoteRpsEnvio.Protocolo);
            }
        }

        /// <summary>
        /// Answers an NFS-e-by-RPS consult from the control files without calling the service. The
        /// request is converted to sn types only to take the RPS number. The file key is
        /// &lt;cnpj&gt;.&lt;RPS number&gt;, looked up first in a same-named subfolder of controle
        /// and then in controle itself. The file's contents go to
        /// ConverteConsultarNfseRpsRespostaOrig. A missing, unreadable or rejected file name yields
        /// a code 99 ConsultarNfseRpsResposta message list.
        /// </summary>
        public void BeltaroConsultarNfseRps(nfsetipos.BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_tallano BeltaroConsultarNfseRps " + VERSAO);

            // Only IdentificacaoRps.Numero of the converted object is used below; the prestador
            // document comes from the original envio.
            sn.ConsultarNfseRpsEnvio consultarNfseRpsEnvio = this.ConverteConsultarNfseRpsEnvio(envio);

            string pasta = "controle";
            string respostaCons = "";
            string respostaConsultaLote = "";
            // Example: RPS number 42 for prestador document <cnpj> gives "<cnpj>.42". The RPS
            // number stands where the lot consult puts the batch number, so a file is found only
            // if it was stored under that RPS number.
            string numLote = envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item + "." + consultarNfseRpsEnvio.IdentificacaoRps.Numero;

            pasta = "controle" + "\\" + numLote;

            if (!Directory.Exists(pasta))
            {
                pasta = "controle";
            }

            // As in the lot consult, a path rejected by CaminhoNaPasta and a missing file both end
            // in the catch below.
            try
            {
                StreamReader fs = new StreamReader(CaminhoNaPasta(pasta, numLote));
                respostaConsultaLote = fs.ReadToEnd();
                fs.Close();
            }
            catch
            {
                // The error uses the ConsultarNfseRpsResposta root so callers parse it the same
                // way as a normal RPS consult answer.
                respostaCons = "<ListaMensagemRetorno><MensagemRetorno><Codigo>99</Codigo><Mensagem>Arquivo " + numLote + " não encontrado na pasta controle!</Mensagem><Correcao>Verifique mensagem retornada</Correcao></MensagemRetorno></ListaMensagemRetorno>";
                resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + respostaCons + "</ConsultarNfseRpsResposta>";
                return;
            }

            respostaConsultaLote = respostaConsultaLote.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>", "");
            resposta = ConverteConsultarNfseRpsRespostaOrig(respostaConsultaLote, envio);//assim que receber o xml faz a conversao e devolve ao sistema
            Log.WriteLine("RESPOSTA convertida\r\n" + resposta);
        }

        /// <summary>
        /// Consults NFS-e by number range through the web service proxy. The request goes from the
        /// generic type to an sn object to an XML string, with namespaces rewritten, and is sent
        /// with CABECALHO as ConsultarNfseFaixa. The reply string is deserialized to
        /// sn.ConsultarNfseFaixaResposta, converted to the generic type and serialized back into
        /// resposta. Nothing here catches, so serialization, network and SOAP failures propagate to
        /// the caller as exceptions.
        /// </summary>
        public void BeltaroConsultarNfse(nfsetipos.BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_tallano BeltaroConsultarNfse " + VERSAO);

            sn.ConsultarNfseFaixaEnvio consultarNfseEnvio = this.ConverteConsultarNfseEnvio(envio);

            Stream stream;
            byte[] buffer;
            XmlSerializer serializer;

            // Serializa para um XML temporário
            stream = new MemoryStream(512000);
            // The serializer writes the namespaces declared on the sn type. The Replace calls
            // below depend on those exact attribute strings appearing in its output.
            serializer = new XmlSerializer(typeof(sn.ConsultarNfseFaixaEnvio));
            serializer.Serialize(stream, consultarNfseEnvio);
            // The stream is rewound because Serialize leaves its position at the end. The buffer
            // is sized to the bytes written, not to the 512000-byte initial capacity.
            stream.Seek(0, SeekOrigin.Begin);
            buffer = new byte[stream.Length];
            stream.Read(buffer, 0, (int)stream.Length);
            String orig = Encoding.UTF8.GetString(buffer);
            // Drops the complex-types namespace declaration and swaps the consult-envelope
            // namespace for the abrasf nfse one. If the serializer's output is spelled
            // differently, these Replace calls change nothing and the original namespaces are
            // sent.
            orig = orig.Replace("xmlns=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd\"", "");
            orig = orig.Replace("xmlns=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_nfse_envio.xsd\"", 
                "xmlns=\"http://www.abrasf.org.br/nfse\"");
            Log.WriteLine("ENVIO convertido\r\n" + orig);

            // Loading into xmlDoc makes a malformed string throw here, before any network call.
            // The string orig, not the document, is what gets sent.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(orig);

            proxy.NfseWS wsProxy = new proxy.NfseWS();
            wsProxy.Url = url;


            // Expect100Continue and SecurityProtocol are static ServicePointManager settings, so
            // they apply to every later HTTP request in the process, not just this proxy call.
            // With Expect100Continue off, the body is sent with the headers without waiting for a
            // 100 Continue reply.
            System.Net.ServicePointManager.Expect100Continue = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 |
                   SecurityProtocolType.Tls |
                   SecurityProtocolType.Tls11 |
                   SecurityProtocolType.Tls12;

            // The certificate is presented for client authentication in the TLS handshake. It
            // needs its private key available for the handshake to use it.
            wsProxy.ClientCertificates.Add(certificado);
            // The proxy takes the header and the data as two strings. Its raw reply is logged
            // before any parsing.
            string resp = wsProxy.ConsultarNfseFaixa(CABECALHO, orig);
            Log.WriteLine("RESPOSTA\r\n" + resp);

            stream = new MemoryStream(512000);
            buffer = Encoding.UTF8.GetBytes(resp);
            stream.Write(buffer, 0, buffer.Length);
            stream.Seek(0, SeekOrigin.Begin);
            // Deserialization expects the reply's root element and namespace to match
            // sn.ConsultarNfseFaixaResposta. A different root makes Deserialize throw
            // InvalidOperationException.
            serializer = new XmlSerializer(typeof(sn.ConsultarNfseFaixaResposta));
            sn.ConsultarNfseFaixaResposta orig1 = (sn.ConsultarNfseFaixaResposta)serializer.Deserialize(stream);

            nfsetipos.ConsultarNfseFaixaResposta resp1 = this.ConverteConsultarNfseResposta(orig1);//assim que recebe faz a conversao e devolve o que a prefeitura retornou

            stream = new MemoryStream(512000);
            // Serializing the generic object again produces the XML text that is returned through
            // resposta.
            serializer = new XmlSerializer(typeof(nfsetipos.ConsultarNfseFaixaResposta));
            serializer.Serialize(stream, resp1);
            stream.Seek(0, SeekOrigin.Begin);
            buffer = new byte[stream.Length];
            stream.Read(buffer, 0, (int)stream.Length);
            resposta = Encoding.UTF8.GetString(buffer);

            Log.WriteLine("RESPOSTA convertida\r\n" + resp);

        }

        private String ConsultarSituacaoLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado)
        {
            Log.WriteLine("plugin_tallano BeltaroConsultarNfseRps " + VERSAO);
            return Rotinas.OperacaoNaoImplementada("EnviarLoteRpsSincrono");
        }

        /// <summary>
        /// Builds the sn send request from the generic batch, one ListaRps entry per RPS.
        /// QuantidadeRps sizes the array and drives the loop, so the source ListaRps must have at
        /// least that many entries. The same holds for ComplementoServicos wherever
        /// ExigibilidadeISS is 4. Every RPS gets the lot-level CpfCnpj and InscricaoMunicipal as
        /// its Prestador. This method keeps the lot Id unprefixed, copies Rps.Id and writes no
        /// control file.
        /// </summary>
        private nfse_tallano.EnviarLoteRpsEnvio ConverteEnviarLoteRpsEnvio(nfsetipos.BeltaroEnviarLoteRpsEnvio orig)
        {
            nfse_tallano.EnviarLoteRpsEnvio dest = new nfse_tallano.EnviarLoteRpsEnvio();
            dest.LoteRps = new nfse_tallano.tcLoteRps();
            dest.LoteRps.Id = orig.EnviarLoteRpsEnvio.LoteRps.Id;
            dest.LoteRps.versao = "2.04";
            dest.LoteRps.NumeroLote = orig.EnviarLoteRpsEnvio.LoteRps.NumeroLote;
            dest.LoteRps.Prestador = new nfse_tallano.tcIdentificacaoPessoaEmpresa();
            dest.LoteRps.Prestador.CpfCnpj = new nfse_tallano.tcCpfCnpj();
            // Any document type other than Cnpj maps to Cpf.
            dest.LoteRps.Prestador.CpfCnpj.ItemElementName = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_tallano.ItemChoiceType.Cnpj : nfse_tallano.ItemChoiceType.Cpf;
            dest.LoteRps.Prestador.CpfCnpj.Item = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            dest.LoteRps.Prestador.InscricaoMunicipal = orig.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;
            dest.LoteRps.QuantidadeRps = orig.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps;
            // A QuantidadeRps of 0 yields an empty list and skips the loop. A negative value makes
            // the array allocation throw OverflowException.
            dest.LoteRps.ListaRps = new nfse_tallano.tcDeclaracaoPrestacaoServico[dest.LoteRps.QuantidadeRps];
            for (int i = 0; i < dest.LoteRps.QuantidadeRps; i++)
            {
                dest.LoteRps.ListaRps[i] = new nfse_tallano.tcDeclaracaoPrestacaoServico();
                dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico = new nfse_tallano.tcInfDeclaracaoPrestacaoServico();
                nfse_tallano.tcInfDeclaracaoPrestacaoServico destinf = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                // Source and destination entries share index i, so the output keeps the input
                // order of the RPS.
                nfsetipos.tcInfDeclaracaoPrestacaoServico originf = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;

                destinf.Rps = new nfse_tallano.tcInfRps();
                nfse_tallano.tcInfRps destrps = destinf.Rps;
                nfsetipos.tcInfRps orgrps = originf.Rps;

                destinf.Competencia = originf.Competencia;

                destinf.Servico = new nfse_tallano.tcDadosServico();
                nfse_tallano.tcDadosServico destServ = destinf.Servico;
                nfsetipos.tcDadosServico orgServ = originf.Servico;

                // The declaration Id is the RPS Id with an "RPS" prefix: Id "15" becomes "RPS15".
                // Rps.Id on the next line keeps the bare value.
                destinf.Id = "RPS" + orgrps.Id;
                destrps.Id = orgrps.Id;
                destrps.IdentificacaoRps = new nfse_tallano.tcIdentificacaoRps();
                destrps.IdentificacaoRps.Numero = orgrps.IdentificacaoRps.Numero;
                destrps.IdentificacaoRps.Serie = orgrps.IdentificacaoRps.Serie;
                destrps.IdentificacaoRps.Tipo = orgrps.IdentificacaoRps.Tipo;
                destrps.DataEmissao = orgrps.DataEmissao;
                destrps.Status = orgrps.Status;
                // The replaced-RPS block is built only when the source has one. Otherwise the
                // reference stays null and XmlSerializer leaves that element out.
                if (orgrps.RpsSubstituido != null)
                {
                    destrps.RpsSubstituido = new nfse_tallano.tcIdentificacaoRps();
                    destrps.RpsSubstituido.Numero = orgrps.RpsSubstituido.Numero;
                    destrps.RpsSubstituido.Serie = orgrps.RpsSubstituido.Serie;
                    destrps.RpsSubstituido.Tipo = orgrps.RpsSubstituido.Tipo;
                }

                // Each *Specified flag is copied along with its value. XmlSerializer writes an
                // optional value-type element only when its Specified companion is true, so a
                // value copied without its flag would be dropped from the XML.
                destinf.RegimeEspecialTributacaoSpecified = originf.RegimeEspecialTributacaoSpecified;
                destinf.RegimeEspecialTributacao = originf.RegimeEspecialTributacao;
                destinf.OptanteSimplesNacional = originf.OptanteSimplesNacional;
                destinf.IncentivoFiscal = originf.IncentivoFiscal;

                destServ.Valores = new nfse_tallano.tcValoresDeclaracaoServico();
                nfse_tallano.tcValoresDeclaracaoServico destVal = destServ.Valores;
                nfsetipos.tcValoresDeclaracaoServico orgVal = orgServ.Valores;

                destVal.ValorServicos = orgVal.ValorServicos;
                destVal.ValorDeducoes = orgVal.ValorDeducoes;
                destVal.ValorDeducoesSpecified = orgVal.ValorDeducoesSpecified;
                destVal.ValorPis = orgVal.ValorPis;
                destVal.ValorPisSpecified = orgVal.ValorPisSpecified;
                destVal.ValorCofins = orgVal.ValorCofins;
                destVal.ValorCofinsSpecified = orgVal.ValorCofinsSpecified;
                destVal.ValorInss = orgVal.ValorInss;
                destVal.ValorInssSpecified = orgVal.ValorInssSpecified;
                destVal.ValorIr = orgVal.ValorIr;
                destVal.ValorIrSpecified = orgVal.ValorIrSpecified;
                destVal.ValorCsll = orgVal.ValorCsll;
                destVal.ValorCsllSpecified = orgVal.ValorCsllSpecified;
                destVal.OutrasRetencoes = orgVal.OutrasRetencoes;
                destVal.OutrasRetencoesSpecified = orgVal.OutrasRetencoesSpecified;
                destVal.ValorIss = orgVal.ValorIss;
                destVal.ValorIssSpecified = orgVal.ValorIssSpecified;
                destVal.Aliquota = orgVal.Aliquota;
                destVal.AliquotaSpecified = orgVal.AliquotaSpecified;
                destVal.DescontoIncondicionado = orgVal.DescontoIncondicionado;
                destVal.DescontoIncondicionadoSpecified = orgVal.DescontoIncondicionadoSpecified;
                destVal.DescontoCondicionado = orgVal.DescontoCondicionado;
                destVal.DescontoCondicionadoSpecified = orgVal.DescontoCondicionadoSpecified;
                destServ.IssRetido = orgServ.IssRetido;
                destServ.ResponsavelRetencao = orgServ.ResponsavelRetencao;
                // RetornItemLista accepts only the "NN.NN" form, such as "07.02". Anything else,
                // including null or "0702", becomes Item0101 without any error.
                destServ.ItemListaServico = this.RetornItemLista(orgServ.ItemListaServico);
                destServ.CodigoCnaeSpecified = orgServ.CodigoCnaeSpecified;
                destServ.CodigoCnae = orgServ.CodigoCnae;
                destServ.CodigoTributacaoMunicipio = orgServ.CodigoTributacaoMunicipio;
                destServ.Discriminacao = orgServ.Discriminacao;
                destServ.CodigoMunicipio = orgServ.CodigoMunicipio;
                destServ.CodigoPais = orgServ.CodigoPais;
                destServ.ExigibilidadeISS = orgServ.ExigibilidadeISS;

                destServ.MunicipioIncidenciaSpecified = false;

                // For ExigibilidadeISS 1, 6 or 7, MunicipioIncidencia is sent and equals the
                // service's CodigoMunicipio. For every other value the element is suppressed
                // through its Specified flag, which was set false just above.
                if (orgServ.ExigibilidadeISS == 1 || orgServ.ExigibilidadeISS == 6 || orgServ.ExigibilidadeISS == 7)
                {
                    destServ.MunicipioIncidenciaSpecified = true;
                    destServ.MunicipioIncidencia = orgServ.CodigoMunicipio;
                }

                destServ.NumeroProcesso = orgServ.NumeroProcesso;

                // The Prestador comes from the lot, not from the individual RPS, so every
                // declaration in the batch names the same provider.
                destinf.Prestador = new nfse_tallano.tcIdentificacaoPessoaEmpresa();
                destinf.Prestador.CpfCnpj = new nfse_tallano.tcCpfCnpj();
                destinf.Prestador.CpfCnpj.ItemElementName = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_tallano.ItemChoiceType.Cnpj : nfse_tallano.ItemChoiceType.Cpf;
                destinf.Prestador.CpfCnpj.Item = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
                destinf.Prestador.InscricaoMunicipal = orig.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;

                destinf.TomadorServico = new nfse_tallano.tcDadosTomador();
                nfse_tallano.tcDadosTomador desttom = destinf.TomadorServico;
                nfsetipos.tcDadosTomador orgtom = originf.Tomador;
                // originf.Tomador must be non-null. IdentificacaoTomador is optional: a null
                // source leaves it out. Inside it, CpfCnpj is built only when present, while
                // InscricaoMunicipal is copied either way.
                if (originf.Tomador.IdentificacaoTomador != null)
                {
                    desttom.IdentificacaoTomador = new nfse_tallano.tcIdentificacaoPessoaEmpresa();
                    if (orgtom.IdentificacaoTomador.CpfCnpj != null)
                    {
                        desttom.IdentificacaoTomador.CpfCnpj = new nfse_tallano.tcCpfCnpj();
                        desttom.IdentificacaoTomador.CpfCnpj.ItemElementName = orgtom.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_tallano.ItemChoiceType.Cnpj : nfse_tallano.ItemChoiceType.Cpf;
                        desttom.IdentificacaoTomador.CpfCnpj.Item = orgtom.IdentificacaoTomador.CpfCnpj.Item;
                    }
                    desttom.IdentificacaoTomador.InscricaoMunicipal = orgtom.IdentificacaoTomador.InscricaoMunicipal;
                }
                desttom.RazaoSocial = orgtom.RazaoSocial;

                // With ExigibilidadeISS 4, the country code may come from ComplementoServicos[i],
                // the complement entry at the same index as this RPS. A null code there keeps the
                // value already copied from the service.
                if (orgServ.ExigibilidadeISS == 4)
                {
                    if (orig.ComplementoServicos[i].Servico.CodigoPais != null)
                        destServ.CodigoPais = orig.ComplementoServicos[i].Servico.CodigoPais;
                }

                // A Uf of "EX", in any letter case, marks the taker's address as foreign. Uf must
                // be non-null whenever Endereco is present, because ToUpper is called on it.
                if (orgtom.Endereco != null)
                {
                    if (orgtom.Endereco.Uf.ToUpper().Equals("EX"))
                    {
                        destServ.CodigoMunicipio = orgServ.CodigoMunicipio;

                        if (orgServ.CodigoPais != null)
                            destServ.CodigoPais = orgServ.CodigoPais;

                        nfse_tallano.tcEnderecoExterior destEx = new nfse_tallano.tcEnderecoExterior();
                        destEx.CodigoPais = orgServ.CodigoPais.ToString().Trim();
                    }
                    else
                    {
                        // For a national address the fields are copied as they are. The state text
                        // is mapped by SelecionaUF, which falls back to DF for codes it does not
                        // know.
                        nfse_tallano.tcEndereco endDest = new nfse_tallano.tcEndereco();

                        endDest.Endereco = orgtom.Endereco.Endereco;
                        endDest.Numero = orgtom.Endereco.Numero;
                        endDest.Complemento = orgtom.Endereco.Complemento;
                        endDest.Bairro = orgtom.Endereco.Bairro;
                        endDest.CodigoMunicipio = orgtom.Endereco.CodigoMunicipio;
                        endDest.Uf = this.SelecionaUF(orgtom.Endereco.Uf);
                        endDest.Cep = orgtom.Endereco.Cep;

                        desttom.Item = endDest;
                    }
                }
                // numconts counts the non-empty contact values: 0 when phone and e-mail are both
                // empty, 2 when both are filled, and 1 otherwise. orgtom.Contato must be non-null,
                // since its members are read here unconditionally.
                int numconts = 0;
                if (String.IsNullOrEmpty(orgtom.Contato.Telefone) && String.IsNullOrEmpty(orgtom.Contato.Email))
                {

                }
                else if (!String.IsNullOrEmpty(orgtom.Contato.Telefone) &&
                         !String.IsNullOrEmpty(orgtom.Contato.Email))
                {
                    numconts = 2;
                }
                else
                {
                    numconts = 1;
                }
                // Contato is created only when there is something to send. Items and
                // ItemsElementName are sized to the same count so each value lines up with its
                // choice type.
                if (numconts > 0)
                {
                    desttom.Contato = new nfse_tallano.tcContato();
                    desttom.Contato.Items = new string[numconts];
                    desttom.Contato.ItemsElementName = new nfse_tallano.ItemsChoiceType[numconts];
                    // The phone always takes slot 0. The e-mail takes slot 0 when it is the only
                    // value and slot 1 when a phone is present. Example: phone empty and e-mail
                    // filled gives numconts 1 and Items = [e-mail], tagged Email.
                    if (!String.IsNullOrEmpty(orgtom.Contato.Telefone))
                    {
                        desttom.Contato.ItemsElementName[0] = nfse_tallano.ItemsChoiceType.Telefone;
                        desttom.Contato.Items[0] = orgtom.Contato.Telefone;
                    }
                    if (!String.IsNullOrEmpty(orgtom.Contato.Email))
                    {
                        if (numconts == 1)
                        {
                            desttom.Contato.ItemsElementName[0] = nfse_tallano.ItemsChoiceType.Email;
                            desttom.Contato.Items[0] = orgtom.Contato.Email;
                        }
                        else
                        {
                            desttom.Contato.ItemsElementName[1] = nfse_tallano.ItemsChoiceType.Email;
                            desttom.Contato.Items[1] = orgtom.Contato.Email;
                        }
                    }
                }
            }

            return dest;
        }

        /// <summary>
        /// Builds the same sn request as ConverteEnviarLoteRpsEnvio, with three differences: the
        /// lot Id gets a "LOTE" prefix, Rps.Id is not filled, and a control file is written. For
        /// each RPS, a key line goes to controle/&lt;cnpj&gt;.&lt;batch&gt;, the same name pattern
        /// the consult methods build when they look up a lot. The method therefore has a
        /// file-system side effect even if the returned object is never sent.
        /// </summary>
        private nfse_tallano.EnviarLoteRpsSincronoEnvio ConverteEnviarLoteRpsEnvioSincrono(nfsetipos.BeltaroEnviarLoteRpsEnvio orig)
        {
            nfse_tallano.EnviarLoteRpsSincronoEnvio dest = new nfse_tallano.EnviarLoteRpsSincronoEnvio();

            dest.LoteRps = new nfse_tallano.tcLoteRps();
            // Example: lot Id "7" is sent as "LOTE7".
            dest.LoteRps.Id = "LOTE" + orig.EnviarLoteRpsEnvio.LoteRps.Id;
            dest.LoteRps.versao = "2.04";

            dest.LoteRps.NumeroLote = orig.EnviarLoteRpsEnvio.LoteRps.NumeroLote;
            dest.LoteRps.Prestador = new nfse_tallano.tcIdentificacaoPessoaEmpresa();
            dest.LoteRps.Prestador.CpfCnpj = new nfse_tallano.tcCpfCnpj();
            dest.LoteRps.Prestador.CpfCnpj.ItemElementName = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_tallano.ItemChoiceType.Cnpj : nfse_tallano.ItemChoiceType.Cpf;
            dest.LoteRps.Prestador.CpfCnpj.Item = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            dest.LoteRps.Prestador.InscricaoMunicipal = orig.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;
            dest.LoteRps.QuantidadeRps = orig.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps;
            dest.LoteRps.ListaRps = new nfse_tallano.tcDeclaracaoPrestacaoServico[dest.LoteRps.QuantidadeRps];
            for (int i = 0; i < dest.LoteRps.QuantidadeRps; i++)
            {
                dest.LoteRps.ListaRps[i] = new nfse_tallano.tcDeclaracaoPrestacaoServico();
                dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico = new nfse_tallano.tcInfDeclaracaoPrestacaoServico();
                nfse_tallano.tcInfDeclaracaoPrestacaoServico destinf = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                nfsetipos.tcInfDeclaracaoPrestacaoServico originf = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;

                destinf.Rps = new nfse_tallano.tcInfRps();
                nfse_tallano.tcInfRps destrps = destinf.Rps;
                nfsetipos.tcInfRps orgrps = originf.Rps;

                destinf.Competencia = originf.Competencia;

                destinf.Servico = new nfse_tallano.tcDadosServico();
                nfse_tallano.tcDadosServico destServ = destinf.Servico;
                nfsetipos.tcDadosServico orgServ = originf.Servico;

                destinf.Id = "RPS" + orgrps.Id;
                destrps.IdentificacaoRps = new nfse_tallano.tcIdentificacaoRps();
                destrps.IdentificacaoRps.Numero = orgrps.IdentificacaoRps.Numero;
                destrps.IdentificacaoRps.Serie = orgrps.IdentificacaoRps.Serie;
                destrps.IdentificacaoRps.Tipo = orgrps.IdentificacaoRps.Tipo;
                destrps.DataEmissao = orgrps.DataEmissao;
                destrps.Status = orgrps.Status;
                if (orgrps.RpsSubstituido != null)
                {
                    destrps.RpsSubstituido = new nfse_tallano.tcIdentificacaoRps();
                    destrps.RpsSubstituido.Numero = orgrps.RpsSubstituido.Numero;
                    destrps.RpsSubstituido.Serie = orgrps.RpsSubstituido.Serie;
                    destrps.RpsSubstituido.Tipo = orgrps.RpsSubstituido.Tipo;
                }

                destinf.RegimeEspecialTributacaoSpecified = originf.RegimeEspecialTributacaoSpecified;
                destinf.RegimeEspecialTributacao = originf.RegimeEspecialTributacao;
                destinf.OptanteSimplesNacional = originf.OptanteSimplesNacional;
                destinf.IncentivoFiscal = originf.IncentivoFiscal;

                destServ.Valores = new nfse_tallano.tcValoresDeclaracaoServico();
                nfse_tallano.tcValoresDeclaracaoServico destVal = destServ.Valores;
                nfsetipos.tcValoresDeclaracaoServico orgVal = orgServ.Valores;

                destVal.ValorServicos = orgVal.ValorServicos;
                destVal.ValorDeducoes = orgVal.ValorDeducoes;
                destVal.ValorDeducoesSpecified = orgVal.ValorDeducoesSpecified;
                destVal.ValorPis = orgVal.ValorPis;
                destVal.ValorPisSpecified = orgVal.ValorPisSpecified;
                destVal.ValorCofins = orgVal.ValorCofins;
                destVal.ValorCofinsSpecified = orgVal.ValorCofinsSpecified;
                destVal.ValorInss = orgVal.ValorInss;
                destVal.ValorInssSpecified = orgVal.ValorInssSpecified;
                destVal.ValorIr = orgVal.ValorIr;
                destVal.ValorIrSpecified = orgVal.ValorIrSpecified;
                destVal.ValorCsll = orgVal.ValorCsll;
                destVal.ValorCsllSpecified = orgVal.ValorCsllSpecified;
                destVal.OutrasRetencoes = orgVal.OutrasRetencoes;
                destVal.OutrasRetencoesSpecified = orgVal.OutrasRetencoesSpecified;
                destVal.ValorIss = orgVal.ValorIss;
                destVal.ValorIssSpecified = orgVal.ValorIssSpecified;
                destVal.Aliquota = orgVal.Aliquota;
                destVal.AliquotaSpecified = orgVal.AliquotaSpecified;
                destVal.DescontoIncondicionado = orgVal.DescontoIncondicionado;
                destVal.DescontoIncondicionadoSpecified = orgVal.DescontoIncondicionadoSpecified;
                destVal.DescontoCondicionado = orgVal.DescontoCondicionado;
                destVal.DescontoCondicionadoSpecified = orgVal.DescontoCondicionadoSpecified;
                destServ.IssRetido = orgServ.IssRetido;
                destServ.ResponsavelRetencao = orgServ.ResponsavelRetencao;

                destServ.ItemListaServico = this.RetornItemLista(orgServ.ItemListaServico);
                destServ.CodigoCnaeSpecified = orgServ.CodigoCnaeSpecified;
                destServ.CodigoCnae = orgServ.CodigoCnae;
                destServ.CodigoTributacaoMunicipio = orgServ.CodigoTributacaoMunicipio;
                destServ.Discriminacao = orgServ.Discriminacao;
                destServ.CodigoMunicipio = orgServ.CodigoMunicipio;
                destServ.CodigoPais = orgServ.CodigoPais;
                destServ.ExigibilidadeISS = orgServ.ExigibilidadeISS;
                destServ.MunicipioIncidenciaSpecified = false;

                if (orgServ.ExigibilidadeISS == 1 || orgServ.ExigibilidadeISS == 6 || orgServ.ExigibilidadeISS == 7)
                {
                    destServ.MunicipioIncidenciaSpecified = true;
                    destServ.MunicipioIncidencia = orgServ.CodigoMunicipio;
                }

                destServ.NumeroProcesso = orgServ.NumeroProcesso;

                destinf.Prestador = new nfse_tallano.tcIdentificacaoPessoaEmpresa();
                destinf.Prestador.CpfCnpj = new nfse_tallano.tcCpfCnpj();
                destinf.Prestador.CpfCnpj.ItemElementName = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_tallano.ItemChoiceType.Cnpj : nfse_tallano.ItemChoiceType.Cpf;
                destinf.Prestador.CpfCnpj.Item = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
                destinf.Prestador.InscricaoMunicipal = orig.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;

                destinf.TomadorServico = new nfse_tallano.tcDadosTomador();
                nfse_tallano.tcDadosTomador desttom = destinf.TomadorServico;
                nfsetipos.tcDadosTomador orgtom = originf.Tomador;
                if (originf.Tomador.IdentificacaoTomador != null)
                {
                    desttom.IdentificacaoTomador = new nfse_tallano.tcIdentificacaoPessoaEmpresa();
                    if (orgtom.IdentificacaoTomador.CpfCnpj != null)
                    {
                        desttom.IdentificacaoTomador.CpfCnpj = new nfse_tallano.tcCpfCnpj();
                        desttom.IdentificacaoTomador.CpfCnpj.ItemElementName = orgtom.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_tallano.ItemChoiceType.Cnpj : nfse_tallano.ItemChoiceType.Cpf;
                        desttom.IdentificacaoTomador.CpfCnpj.Item = orgtom.IdentificacaoTomador.CpfCnpj.Item;
                    }
                    desttom.IdentificacaoTomador.InscricaoMunicipal = orgtom.IdentificacaoTomador.InscricaoMunicipal;
                }
                desttom.RazaoSocial = orgtom.RazaoSocial;

                if (orgServ.ExigibilidadeISS == 4)
                {
                    if (orig.ComplementoServicos[i].Servico.CodigoPais != null)
                        destServ.CodigoPais = orig.ComplementoServicos[i].Servico.CodigoPais;
                }

                if (orgtom.Endereco != null)
                {
                    if (orgtom.Endereco.Uf.ToUpper().Equals("EX"))
                    {
                        destServ.CodigoMunicipio = orgServ.CodigoMunicipio;

                        if (orgServ.CodigoPais != null)
                            destServ.CodigoPais = orgServ.CodigoPais;

                        // A foreign taker gets only a country code: the service's CodigoPais as
                        // trimmed text. That code must be non-null here, because ToString is
                        // called on it without the check made just above.
                        nfse_tallano.tcEnderecoExterior destEx = new nfse_tallano.tcEnderecoExterior();
                        destEx.CodigoPais = orgServ.CodigoPais.ToString().Trim();
                        desttom.Item = destEx;
                    }
                    else
                    {
                        nfse_tallano.tcEndereco endDest = new nfse_tallano.tcEndereco();

                        endDest.Endereco = orgtom.Endereco.Endereco;
                        endDest.Numero = orgtom.Endereco.Numero;
                        endDest.Complemento = orgtom.Endereco.Complemento;
                        endDest.Bairro = orgtom.Endereco.Bairro;
                        endDest.CodigoMunicipio = orgtom.Endereco.CodigoMunicipio;
                        endDest.Uf = this.SelecionaUF(orgtom.Endereco.Uf);
                        endDest.Cep = orgtom.Endereco.Cep;

                        desttom.Item = endDest;
                    }
                }
                int numconts = 0;
                if (String.IsNullOrEmpty(orgtom.Contato.Telefone) && String.IsNullOrEmpty(orgtom.Contato.Email))
                {

                }
                else if (!String.IsNullOrEmpty(orgtom.Contato.Telefone) &&
                         !String.IsNullOrEmpty(orgtom.Contato.Email))
                {
                    numconts = 2;
                }
                else
                {
                    numconts = 1;
                }
                if (numconts > 0)
                {
                    desttom.Contato = new nfse_tallano.tcContato();
                    desttom.Contato.Items = new string[numconts];
                    desttom.Contato.ItemsElementName = new nfse_tallano.ItemsChoiceType[numconts];
                    if (!String.IsNullOrEmpty(orgtom.Contato.Telefone))
                    {
                        desttom.Contato.ItemsElementName[0] = nfse_tallano.ItemsChoiceType.Telefone;
                        desttom.Contato.Items[0] = orgtom.Contato.Telefone;
                    }
                    if (!String.IsNullOrEmpty(orgtom.Contato.Email))
                    {
                        if (numconts == 1)
                        {
                            desttom.Contato.ItemsElementName[0] = nfse_tallano.ItemsChoiceType.Email;
                            desttom.Contato.Items[0] = orgtom.Contato.Email;
                        }
                        else
                        {
                            desttom.Contato.ItemsElementName[1] = nfse_tallano.ItemsChoiceType.Email;
                            desttom.Contato.Items[1] = orgtom.Contato.Email;
                        }
                    }
                }


                //Para consulta
                string chave = destinf.Id + "." + destrps.IdentificacaoRps.Numero + "." + destrps.IdentificacaoRps.Serie
                                            + "." + destrps.IdentificacaoRps.Tipo + "." + dest.LoteRps.Prestador.CpfCnpj.Item
                                            + "." + dest.LoteRps.Prestador.InscricaoMunicipal;
                // The folder is created on demand so the first batch in a fresh working directory
                // can be recorded. The key written below joins the declaration Id, RPS number,
                // series, type, prestador document and municipal registration with dots, e.g.
                // "RPS15.15.A.<tipo>.<cnpj>.<im>".
                if (!Directory.Exists("controle"))
                {
                    Directory.CreateDirectory("controle");
                }

                // The file name has the form <cnpj>.<batch>, the same shape
                // BeltaroConsultarLoteRps builds from the protocol file's contents.
                String num = dest.LoteRps.Prestador.CpfCnpj.Item + "." + dest.LoteRps.NumeroLote;
                // The append flag is false for the first RPS and true afterwards. Each conversion
                // therefore starts a new file, which ends with one key line per RPS in list order.
                StreamWriter fs = new StreamWriter("controle" + "\\" + num, i > 0);
                fs.WriteLine(chave);
                fs.Close();
            }

            return dest;
        }

        private nfsetipos.EnviarLoteRpsResposta ConverteEnviarLoteRpsResposta(nfse_tallano.EnviarLoteRpsResposta orig)
        {
            nfsetipos.EnviarLoteRpsResposta dest = null;

            return dest;
        }

        /// <summary>
        /// Maps the lot consult request to sn types. Only the prestador's document and the protocol
        /// are carried over; InscricaoMunicipal is not set.
        /// </summary>
        public sn.ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(nfsetipos.BeltaroConsultarLoteRpsEnvio orig)
        {
            sn.ConsultarLoteRpsEnvio dest = new sn.ConsultarLoteRpsEnvio();

            dest.Prestador = new sn.tcIdentificacaoPessoaEmpresa();
            dest.Prestador.CpfCnpj = new sn.tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? sn.ItemChoiceType.Cnpj : sn.ItemChoiceType.Cpf;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;

            dest.Protocolo = orig.ConsultarLoteRpsEnvio.Protocolo;

            return dest;
        }

        /// <summary>
        /// Converts a typed lot consult reply. A message list becomes Situacao 3 with the messages
        /// copied. An NFS-e list becomes Situacao 4, with each CompNfse converted through
        /// ConverteNfse and tagged versao "2.00". Any other item type leaves Item unset, and a null
        /// Item throws on GetType.
        /// </summary>
        public nfsetipos.ConsultarLoteRpsResposta ConverteConsultarLoteRpsResposta(nfse_tallano.ConsultarLoteRpsResposta orig)
        {
            nfsetipos.ConsultarLoteRpsResposta dest = new nfsetipos.ConsultarLoteRpsResposta();

            if (orig.Item.GetType() == typeof(nfse_tallano.ListaMensagemRetorno))
            {
                dest.Situacao = 3;
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                this.ConverteListaMensagemRetorno((nfse_tallano.ListaMensagemRetorno)orig.Item,
                                                    (nfsetipos.ListaMensagemRetorno)dest.Item);
            }

            if (orig.Item.GetType() == typeof(sn.ConsultarLoteRpsRespostaListaNfse))
            {
                dest.Situacao = 4;
                dest.Item = new nfsetipos.ConsultarLoteRpsRespostaListaNfse();
                sn.ConsultarLoteRpsRespostaListaNfse arr = (sn.ConsultarLoteRpsRespostaListaNfse)orig.Item;
                // The result array has exactly as many entries as the reply's CompNfse. A null
                // CompNfse array throws on Length.
                nfsetipos.tcCompNfse[] ret = new nfsetipos.tcCompNfse[arr.CompNfse.Length];
                for (int i = 0; i < ret.Length; i++)
                {
                    ret[i] = new nfsetipos.tcCompNfse();
                    ret[i].Nfse = new nfsetipos.tcNfse();
                    ret[i].Nfse.versao = "2.00";
                    ret[i].Nfse.InfNfse = new nfsetipos.tcInfNfse();

                    nfse_tallano.tcInfNfse nfseOrig = arr.CompNfse[i].Nfse.InfNfse;
                    nfsetipos.tcInfNfse nfseDest = ret[i].Nfse.InfNfse;

                    this.ConverteNfse(nfseOrig, nfseDest);
                }

                ((nfsetipos.ConsultarLoteRpsRespostaListaNfse)dest.Item).CompNfse = ret;

            }

            return dest;
        }

        /// <summary>
        /// Maps the NFS-e-by-RPS request. The prestador document and municipal registration are
        /// copied as they are, along with the RPS number, series and type.
        /// </summary>
        public sn.ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(nfsetipos.BeltaroConsultarNfseRpsEnvio orig)
        {
            sn.ConsultarNfseRpsEnvio dest = new sn.ConsultarNfseRpsEnvio();

            dest.Prestador = new sn.tcIdentificacaoPessoaEmpresa();
            dest.Prestador.CpfCnpj = new sn.tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? sn.ItemChoiceType.Cnpj : sn.ItemChoiceType.Cpf;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseRpsEnvio.Prestador.InscricaoMunicipal;
            dest.IdentificacaoRps = new sn.tcIdentificacaoRps();
            dest.IdentificacaoRps.Numero = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero;
            dest.IdentificacaoRps.Serie = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie;
            dest.IdentificacaoRps.Tipo = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo;

            return dest;
        }

        /// <summary>
        /// Uses the same dispatch as the lot reply, without a Situacao. A message list is copied,
        /// and a single CompNfse is converted through ConverteNfse into dest.Item. Unknown item
        /// types leave Item null.
        /// </summary>
        public nfsetipos.ConsultarNfseRpsResposta ConverteConsultarNfseRpsResposta(nfse_tallano.ConsultarNfseRpsResposta orig)
        {
            nfsetipos.ConsultarNfseRpsResposta dest = new nfsetipos.ConsultarNfseRpsResposta();

            if (orig.Item.GetType() == typeof(nfse_tallano.ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                this.ConverteListaMensagemRetorno((nfse_tallano.ListaMensagemRetorno)orig.Item,
                                                    (nfsetipos.ListaMensagemRetorno)dest.Item);
            }

            if (orig.Item.GetType() == typeof(nfse_tallano.tcCompNfse))
            {
                nfsetipos.tcCompNfse ret = new nfsetipos.tcCompNfse();
                ret.Nfse = new nfsetipos.tcNfse();
                ret.Nfse.InfNfse = new nfsetipos.tcInfNfse();

                nfse_tallano.tcInfNfse nfseOrig = ((nfse_tallano.tcCompNfse)orig.Item).Nfse.InfNfse;
                nfsetipos.tcInfNfse nfseDest = ret.Nfse.InfNfse;

                this.ConverteNfse(nfseOrig, nfseDest);

                dest.Item = ret;
            }

            return dest;
        }

        /// <summary>
        /// Maps the range consult. The prestador, the first and last NFS-e numbers of the range and
        /// the page number are copied unchanged.
        /// </summary>
        public sn.ConsultarNfseFaixaEnvio ConverteConsultarNfseEnvio(nfsetipos.BeltaroConsultarNfseEnvio orig)
        {
            sn.ConsultarNfseFaixaEnvio dest = new sn.ConsultarNfseFaixaEnvio();

            dest.Prestador = new sn.tcIdentificacaoPessoaEmpresa();
            dest.Prestador.CpfCnpj = new sn.tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? sn.ItemChoiceType.Cnpj : sn.ItemChoiceType.Cpf;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseFaixaEnvio.Prestador.InscricaoMunicipal;

            dest.Faixa = new sn.ConsultarNfseFaixaEnvioFaixa();
            dest.Faixa.NumeroNfseInicial = orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial;
            dest.Faixa.NumeroNfseFinal = orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal;
            dest.Pagina = orig.ConsultarNfseFaixaEnvio.Pagina;

            return dest;
        }

        /// <summary>
        /// Converts the range consult reply. A message list is copied. An NFS-e list becomes one
        /// generic CompNfse per entry, each tagged versao "2.00" and filled with the fields
        /// ConverteNfse copies.
        /// </summary>
        public nfsetipos.ConsultarNfseFaixaResposta ConverteConsultarNfseResposta(sn.ConsultarNfseFaixaResposta orig)
        {
            nfsetipos.ConsultarNfseFaixaResposta dest = new nfsetipos.ConsultarNfseFaixaResposta();

            if (orig.Item.GetType() == typeof(sn.ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                this.ConverteListaMensagemRetorno((sn.ListaMensagemRetorno)orig.Item,
                                                    (nfsetipos.ListaMensagemRetorno)dest.Item);
            }

            if (orig.Item.GetType() == typeof(nfse_tallano.ConsultarNfseFaixaRespostaListaNfse))
            {
                dest.Item = new nfsetipos.ConsultarNfseFaixaRespostaListaNfse();

                nfse_tallano.ConsultarNfseFaixaRespostaListaNfse arrRet = (nfse_tallano.ConsultarNfseFaixaRespostaListaNfse)orig.Item;
                nfsetipos.tcCompNfse[] ret = new nfsetipos.tcCompNfse[arrRet.CompNfse.Length];
                for (int i = 0; i < ret.Length; i++)
                {
                    ret[i] = new nfsetipos.tcCompNfse();
                    ret[i].Nfse = new nfsetipos.tcNfse();
                    ret[i].Nfse.versao = "2.00";
                    ret[i].Nfse.InfNfse = new nfsetipos.tcInfNfse();

                    nfse_tallano.tcInfNfse nfseOrig = arrRet.CompNfse[i].Nfse.InfNfse;
                    nfsetipos.tcInfNfse nfseDest = ret[i].Nfse.InfNfse;

                    this.ConverteNfse(nfseOrig, nfseDest);
                }

                ((nfsetipos.ConsultarNfseFaixaRespostaListaNfse)dest.Item).CompNfse = ret;
            }

            return dest;
        }

        /// <summary>
        /// Builds the sn cancel request and normalizes the NFS-e number. When the configurator
        /// complement formataNumero for the document is "nao", the number is only parsed. Otherwise
        /// FormataNumero first drops four leading characters from numbers longer than nine.
        /// Example: "999900000042" becomes "00000042" and then "42"; with "nao" it stays
        /// "999900000042". A non-numeric number makes long.Parse throw.
        /// </summary>
        public sn.CancelarNfseEnvio ConverteCancelarNfseEnvio(nfsetipos.CancelarNfseEnvio orig)
        {
            sn.CancelarNfseEnvio dest = new sn.CancelarNfseEnvio();
            dest.Pedido = new sn.tcPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento = new sn.tcInfPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento.Id = orig.Pedido.InfPedidoCancelamento.Id;

            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new sn.tcIdentificacaoNfse();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new sn.tcCpfCnpj();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? sn.ItemChoiceType.Cnpj : sn.ItemChoiceType.Cpf;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;

            dest.Pedido.InfPedidoCancelamento.CodigoCancelamento = orig.Pedido.InfPedidoCancelamento.CodigoCancelamento;

            long numero = 0;
            if (FunGenericas.BuscaComplementosConfigurador(orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item, "formataNumero") == "nao")
                numero = long.Parse(orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
            else
                numero = long.Parse(FormataNumero(orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero));
            // This overwrites the raw number copied earlier, so only the normalized text reaches
            // the request.
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = numero.ToString();

            return dest;
        }

        /// <summary>
        /// Converts a cancel reply and sets erros by reference. A message list sets it true and
        /// copies the messages. A cancellation sets it false and yields a one-element array tagged
        /// versao "2.00". For any other item type, erros keeps the caller's value and Item stays
        /// null.
        /// </summary>
        public nfsetipos.CancelarNfseResposta ConverteCancelarNfseResposta(sn.CancelarNfseResposta orig, string xmlresp, ref bool erros)
        {
            nfsetipos.CancelarNfseResposta dest = new nfsetipos.CancelarNfseResposta();

            if (orig.Item.GetType() == typeof(sn.ListaMensagemRetorno))
            {
                erros = true;
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                this.ConverteListaMensagemRetorno((sn.ListaMensagemRetorno)orig.Item,
                                                    (nfsetipos.ListaMensagemRetorno)dest.Item);
            }

            if (orig.Item.GetType() == typeof(sn.tcCancelamentoNfse))
            {
                erros = false;

                nfsetipos.tcCancelamentoNfse[] ret = new nfsetipos.tcCancelamentoNfse[1];
                ret[0] = new nfsetipos.tcCancelamentoNfse();
                ret[0].versao = "2.00";

                dest.Item = ret;
            }

            return dest;
        }

        /// <summary>
        /// Copies service messages into the generic list. A null or empty source returns early,
        /// leaving dest.MensagemRetorno as it was (null for a new list). Otherwise the array gets
        /// one entry per message, with Codigo, Mensagem and Correcao copied in order.
        /// </summary>
        private void ConverteListaMensagemRetorno(sn.ListaMensagemRetorno orig, nfsetipos.ListaMensagemRetorno dest)
        {
            if (orig.MensagemRetorno == null || orig.MensagemRetorno.Length == 0)
                return;
            dest.MensagemRetorno = new nfsetipos.tcMensagemRetorno[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetorno();
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
                dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
            }
        }

        /// <summary>
        /// Fills a generic InfNfse from an sn one. It copies the number, verification code and
        /// emission date, then the RPS identification, RPS date and status, Competencia,
        /// OptanteSimplesNacional and IncentivoFiscal. nfseOrig must have a
        /// DeclaracaoPrestacaoServico with an Rps, or these reads throw.
        /// </summary>
        private void ConverteNfse(nfse_tallano.tcInfNfse nfseOrig, nfsetipos.tcInfNfse nfseDest)
        {
            nfseDest.Numero = nfseOrig.Numero;
            nfseDest.CodigoVerificacao = nfseOrig.CodigoVerificacao;
            nfseDest.DataEmissao = nfseOrig.DataEmissao;

            nfseDest.DeclaracaoPrestacaoServico = new nfsetipos.tcDeclaracaoPrestacaoServico();
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new nfsetipos.tcInfDeclaracaoPrestacaoServico();
            nfse_tallano.tcInfDeclaracaoPrestacaoServico originf = nfseOrig.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
            nfsetipos.tcInfDeclaracaoPrestacaoServico destinf = nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;

            destinf.Rps = new nfsetipos.tcInfRps();
            destinf.Rps.IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
            destinf.Rps.IdentificacaoRps.Numero = originf.Rps.IdentificacaoRps.Numero;
            destinf.Rps.IdentificacaoRps.Serie = originf.Rps.IdentificacaoRps.Serie;
            destinf.Rps.IdentificacaoRps.Tipo = originf.Rps.IdentificacaoRps.Tipo;
            destinf.Rps.DataEmissao = originf.Rps.DataEmissao;
            destinf.Rps.Status = originf.Rps.Status;
            destinf.Competencia = originf.Competencia;
            destinf.OptanteSimplesNacional = originf.OptanteSimplesNacional;
            destinf.IncentivoFiscal = originf.IncentivoFiscal;
        }

        /// <summary>
        /// Stores a lot answer as lotes/&lt;chave&gt;, replacing any previous file. WriteLine adds
        /// a line break, and LeArquivoConsultarloteRpsResposta reads back only the first line, so
        /// the text must be on one line to survive the round trip. The lotes folder must already
        /// exist.
        /// </summary>
        private void GravaRetornoConsultarLote(string resposta, string chave)
        {
            StreamWriter fs = new StreamWriter("lotes\\" + chave);
            fs.WriteLine(resposta);
            fs.Close();
        }

        /// <summary>
        /// Returns the stored answer for &lt;cnpj&gt;.&lt;protocol&gt; from the lotes folder,
        /// reading only its first line. A missing file, an unreadable one, or a name CaminhoNaPasta
        /// rejects all produce a Situacao 3 document with code 99. An empty file gives null, since
        /// ReadLine returns null at end of stream.
        /// </summary>
        private string LeArquivoConsultarloteRpsResposta(string cnpj, string protocolo)
        {
            string lote = cnpj + "." + protocolo;

            string respostaConsultaLote = "";

            try
            {
                StreamReader fs = new StreamReader(CaminhoNaPasta("lotes", lote));
                respostaConsultaLote = fs.ReadLine();
                fs.Close();

                return respostaConsultaLote;
            }
            catch
            {
                respostaConsultaLote = "<ConsultarLoteRpsResposta><Situacao>3</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>99</Codigo><Mensagem>Arquivo " + lote + " não encontrado na pasta lotes!</Mensagem>"
                    + "<Correcao>Verificar erro retornado da Prefeitura</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                return respostaConsultaLote;
            }
        }

        /// <summary>
        /// Maps a service list code in "NN.NN" form to the sn enum through a chain of exact,
        /// case-sensitive comparisons. Codes not in the chain, such as "03.01", "07.14", "13.01" or
        /// "17.07", fall through to Item0101 instead of failing. A null argument throws
        /// NullReferenceException on the first Equals; RetornItemLista holds the same table as a
        /// switch and maps null to the default instead.
        /// </summary>
        public sn.tsItemListaServico retornItemListaServico(string itemlista)
        {
            if (itemlista.Equals("01.01"))
                return sn.tsItemListaServico.Item0101;
            else if (itemlista.Equals("01.02"))
                return sn.tsItemListaServico.Item0102;
            else if (itemlista.Equals("01.03"))
                return sn.tsItemListaServico.Item0103;
            else if (itemlista.Equals("01.04"))
                return sn.tsItemListaServico.Item0104;
            else if (itemlista.Equals("01.05"))
                return sn.tsItemListaServico.Item0105;
            else if (itemlista.Equals("01.06"))
                return sn.tsItemListaServico.Item0106;
            else if (itemlista.Equals("01.07"))
                return sn.tsItemListaServico.Item0107;
            else if (itemlista.Equals("01.08"))
                return sn.tsItemListaServico.Item0108;
            else if (itemlista.Equals("02.01"))
                return sn.tsItemListaServico.Item0201;
            else if (itemlista.Equals("03.02"))
                return sn.tsItemListaServico.Item0302;
            else if (itemlista.Equals("03.03"))
                return sn.tsItemListaServico.Item0303;
            else if (itemlista.Equals("03.04"))
                return sn.tsItemListaServico.Item0304;
            else if (itemlista.Equals("03.05"))
                return sn.tsItemListaServico.Item0305;
            else if (itemlista.Equals("04.01"))
                return sn.tsItemListaServico.Item0401;
            else if (itemlista.Equals("04.02"))
                return sn.tsItemListaServico.Item0402;
            else if (itemlista.Equals("04.03"))
                return sn.tsItemListaServico.Item0403;
            else if (itemlista.Equals("04.04"))
                return sn.tsItemListaServico.Item0404;
            else if (itemlista.Equals("04.05"))
                return sn.tsItemListaServico.Item0405;
            else if (itemlista.Equals("04.06"))
                return sn.tsItemListaServico.Item0406;
            else if (itemlista.Equals("04.07"))
                return sn.tsItemListaServico.Item0407;
            else if (itemlista.Equals("04.08"))
                return sn.tsItemListaServico.Item0408;
            else if (itemlista.Equals("04.09"))
                return sn.tsItemListaServico.Item0409;
            else if (itemlista.Equals("04.10"))
                return sn.tsItemListaServico.Item0410;
            else if (itemlista.Equals("04.11"))
                return sn.tsItemListaServico.Item0411;
            else if (itemlista.Equals("04.12"))
                return sn.tsItemListaServico.Item0412;
            else if (itemlista.Equals("04.13"))
                return sn.tsItemListaServico.Item0413;
            else if (itemlista.Equals("04.14"))
                return sn.tsItemListaServico.Item0414;
            else if (itemlista.Equals("04.15"))
                return sn.tsItemListaServico.Item0415;
            else if (itemlista.Equals("04.16"))
                return sn.tsItemListaServico.Item0416;
            else if (itemlista.Equals("04.17"))
                return sn.tsItemListaServico.Item0417;
            else if (itemlista.Equals("04.18"))
                return sn.tsItemListaServico.Item0418;
            else if (itemlista.Equals("04.19"))
                return sn.tsItemListaServico.Item0419;
            else if (itemlista.Equals("04.20"))
                return sn.tsItemListaServico.Item0420;
            else if (itemlista.Equals("04.21"))
                return sn.tsItemListaServico.Item0421;
            else if (itemlista.Equals("04.22"))
                return sn.tsItemListaServico.Item0422;
            else if (itemlista.Equals("04.23"))
                return sn.tsItemListaServico.Item0423;
            else if (itemlista.Equals("05.01"))
                return sn.tsItemListaServico.Item0501;
            else if (itemlista.Equals("05.02"))
                return sn.tsItemListaServico.Item0502;
            else if (itemlista.Equals("05.03"))
                return sn.tsItemListaServico.Item0503;
            else if (itemlista.Equals("05.04"))
                return sn.tsItemListaServico.Item0504;
            else if (itemlista.Equals("05.05"))
                return sn.tsItemListaServico.Item0505;
            else if (itemlista.Equals("05.06"))
                return sn.tsItemListaServico.Item0506;
            else if (itemlista.Equals("05.07"))
                return sn.tsItemListaServico.Item0507;
            else if (itemlista.Equals("05.08"))
                return sn.tsItemListaServico.Item0508;
            else if (itemlista.Equals("05.09"))
                return sn.tsItemListaServico.Item0509;
            else if (itemlista.Equals("06.01"))
                return sn.tsItemListaServico.Item0601;
            else if (itemlista.Equals("06.02"))
                return sn.tsItemListaServico.Item0602;
            else if (itemlista.Equals("06.03"))
                return sn.tsItemListaServico.Item0603;
            else if (itemlista.Equals("06.04"))
                return sn.tsItemListaServico.Item0604;
            else if (itemlista.Equals("06.05"))
                return sn.tsItemListaServico.Item0605;
            else if (itemlista.Equals("07.01"))
                return sn.tsItemListaServico.Item0701;
            else if (itemlista.Equals("07.02"))
                return sn.tsItemListaServico.Item0702;
            else if (itemlista.Equals("07.03"))
                return sn.tsItemListaServico.Item0703;
            else if (itemlista.Equals("07.04"))
                return sn.tsItemListaServico.Item0704;
            else if (itemlista.Equals("07.05"))
                return sn.tsItemListaServico.Item0705;
            else if (itemlista.Equals("07.06"))
                return sn.tsItemListaServico.Item0706;
            else if (itemlista.Equals("07.07"))
                return sn.tsItemListaServico.Item0707;
            else if (itemlista.Equals("07.08"))
                return sn.tsItemListaServico.Item0708;
            else if (itemlista.Equals("07.09"))
                return sn.tsItemListaServico.Item0709;
            else if (itemlista.Equals("07.10"))
                return sn.tsItemListaServico.Item0710;
            else if (itemlista.Equals("07.11"))
                return sn.tsItemListaServico.Item0711;
            else if (itemlista.Equals("07.12"))
                return sn.tsItemListaServico.Item0712;
            else if (itemlista.Equals("07.13"))
                return sn.tsItemListaServico.Item0713;
            else if (itemlista.Equals("07.16"))
                return sn.tsItemListaServico.Item0716;
            else if (itemlista.Equals("07.17"))
                return sn.tsItemListaServico.Item0717;
            else if (itemlista.Equals("07.18"))
                return sn.tsItemListaServico.Item0718;
            else if (itemlista.Equals("07.19"))
                return sn.tsItemListaServico.Item0719;
            else if (itemlista.Equals("07.20"))
                return sn.tsItemListaServico.Item0720;
            else if (itemlista.Equals("07.21"))
                return sn.tsItemListaServico.Item0721;
            else if (itemlista.Equals("07.22"))
                return sn.tsItemListaServico.Item0722;
            else if (itemlista.Equals("08.01"))
                return sn.tsItemListaServico.Item0801;
            else if (itemlista.Equals("08.02"))
                return sn.tsItemListaServico.Item0802;
            else if (itemlista.Equals("09.01"))
                return sn.tsItemListaServico.Item0901;
            else if (itemlista.Equals("09.02"))
                return sn.tsItemListaServico.Item0902;
            else if (itemlista.Equals("09.03"))
                return sn.tsItemListaServico.Item0903;
            else if (itemlista.Equals("10.01"))
                return sn.tsItemListaServico.Item1001;
            else if (itemlista.Equals("10.02"))
                return sn.tsItemListaServico.Item1002;
            else if (itemlista.Equals("10.03"))
                return sn.tsItemListaServico.Item1003;
            else if (itemlista.Equals("10.04"))
                return sn.tsItemListaServico.Item1004;
            else if (itemlista.Equals("10.05"))
                return sn.tsItemListaServico.Item1005;
            else if (itemlista.Equals("10.06"))
                return sn.tsItemListaServico.Item1006;
            else if (itemlista.Equals("10.07"))
                return sn.tsItemListaServico.Item1007;
            else if (itemlista.Equals("10.08"))
                return sn.tsItemListaServico.Item1008;
            else if (itemlista.Equals("10.09"))
                return sn.tsItemListaServico.Item1009;
            else if (itemlista.Equals("10.10"))
                return sn.tsItemListaServico.Item1010;
            else if (itemlista.Equals("11.01"))
                return sn.tsItemListaServico.Item1101;
            else if (itemlista.Equals("11.02"))
                return sn.tsItemListaServico.Item1102;
            else if (itemlista.Equals("11.03"))
                return sn.tsItemListaServico.Item1103;
            else if (itemlista.Equals("11.04"))
                return sn.tsItemListaServico.Item1104;
            else if (itemlista.Equals("12.01"))
                return sn.tsItemListaServico.Item1201;
            else if (itemlista.Equals("12.02"))
                return sn.tsItemListaServico.Item1202;
            else if (itemlista.Equals("12.03"))
                return sn.tsItemListaServico.Item1203;
            else if (itemlista.Equals("12.04"))
                return sn.tsItemListaServico.Item1204;
            else if (itemlista.Equals("12.05"))
                return sn.tsItemListaServico.Item1205;
            else if (itemlista.Equals("12.06"))
                return sn.tsItemListaServico.Item1206;
            else if (itemlista.Equals("12.07"))
                return sn.tsItemListaServico.Item1207;
            else if (itemlista.Equals("12.08"))
                return sn.tsItemListaServico.Item1208;
            else if (itemlista.Equals("12.09"))
                return sn.tsItemListaServico.Item1209;
            else if (itemlista.Equals("12.10"))
                return sn.tsItemListaServico.Item1210;
            else if (itemlista.Equals("12.11"))
                return sn.tsItemListaServico.Item1211;
            else if (itemlista.Equals("12.12"))
                return sn.tsItemListaServico.Item1212;
            else if (itemlista.Equals("12.13"))
                return sn.tsItemListaServico.Item1213;
            else if (itemlista.Equals("12.14"))
                return sn.tsItemListaServico.Item1214;
            else if (itemlista.Equals("12.15"))
                return sn.tsItemListaServico.Item1215;
            else if (itemlista.Equals("12.16"))
                return sn.tsItemListaServico.Item1216;
            else if (itemlista.Equals("12.17"))
                return sn.tsItemListaServico.Item1217;
            else if (itemlista.Equals("13.02"))
                return sn.tsItemListaServico.Item1302;
            else if (itemlista.Equals("13.03"))
                return sn.tsItemListaServico.Item1303;
            else if (itemlista.Equals("13.04"))
                return sn.tsItemListaServico.Item1304;
            else if (itemlista.Equals("13.05"))
                return sn.tsItemListaServico.Item1305;
            else if (itemlista.Equals("14.01"))
                return sn.tsItemListaServico.Item1401;
            else if (itemlista.Equals("14.02"))
                return sn.tsItemListaServico.Item1402;
            else if (itemlista.Equals("14.03"))
                return sn.tsItemListaServico.Item1403;
            else if (itemlista.Equals("14.04"))
                return sn.tsItemListaServico.Item1404;
            else if (itemlista.Equals("14.05"))
                return sn.tsItemListaServico.Item1405;
            else if (itemlista.Equals("14.06"))
                return sn.tsItemListaServico.Item1406;
            else if (itemlista.Equals("14.07"))
                return sn.tsItemListaServico.Item1407;
            else if (itemlista.Equals("14.08"))
                return sn.tsItemListaServico.Item1408;
            else if (itemlista.Equals("14.09"))
                return sn.tsItemListaServico.Item1409;
            else if (itemlista.Equals("14.10"))
                return sn.tsItemListaServico.Item1410;
            else if (itemlista.Equals("14.11"))
                return sn.tsItemListaServico.Item1411;
            else if (itemlista.Equals("14.12"))
                return sn.tsItemListaServico.Item1412;
            else if (itemlista.Equals("14.13"))
                return sn.tsItemListaServico.Item1413;
            else if (itemlista.Equals("15.01"))
                return sn.tsItemListaServico.Item1501;
            else if (itemlista.Equals("15.02"))
                return sn.tsItemListaServico.Item1502;
            else if (itemlista.Equals("15.03"))
                return sn.tsItemListaServico.Item1503;
            else if (itemlista.Equals("15.04"))
                return sn.tsItemListaServico.Item1504;
            else if (itemlista.Equals("15.05"))
                return sn.tsItemListaServico.Item1505;
            else if (itemlista.Equals("15.06"))
                return sn.tsItemListaServico.Item1506;
            else if (itemlista.Equals("15.07"))
                return sn.tsItemListaServico.Item1507;
            else if (itemlista.Equals("15.08"))
                return sn.tsItemListaServico.Item1508;
            else if (itemlista.Equals("15.09"))
                return sn.tsItemListaServico.Item1509;
            else if (itemlista.Equals("15.10"))
                return sn.tsItemListaServico.Item1510;
            else if (itemlista.Equals("15.11"))
                return sn.tsItemListaServico.Item1511;
            else if (itemlista.Equals("15.12"))
                return sn.tsItemListaServico.Item1512;
            else if (itemlista.Equals("15.13"))
                return sn.tsItemListaServico.Item1513;
            else if (itemlista.Equals("15.14"))
                return sn.tsItemListaServico.Item1514;
            else if (itemlista.Equals("15.15"))
                return sn.tsItemListaServico.Item1515;
            else if (itemlista.Equals("15.16"))
                return sn.tsItemListaServico.Item1516;
            else if (itemlista.Equals("15.17"))
                return sn.tsItemListaServico.Item1517;
            else if (itemlista.Equals("15.18"))
                return sn.tsItemListaServico.Item1518;
            else if (itemlista.Equals("16.01"))
                return sn.tsItemListaServico.Item1601;
            else if (itemlista.Equals("17.01"))
                return sn.tsItemListaServico.Item1701;
            else if (itemlista.Equals("17.02"))
                return sn.tsItemListaServico.Item1702;
            else if (itemlista.Equals("17.03"))
                return sn.tsItemListaServico.Item1703;
            else if (itemlista.Equals("17.04"))
                return sn.tsItemListaServico.Item1704;
            else if (itemlista.Equals("17.05"))
                return sn.tsItemListaServico.Item1705;
            else if (itemlista.Equals("17.06"))
                return sn.tsItemListaServico.Item1706;
            else if (itemlista.Equals("17.08"))
                return sn.tsItemListaServico.Item1708;
            else if (itemlista.Equals("17.09"))
                return sn.tsItemListaServico.Item1709;
            else if (itemlista.Equals("17.10"))
                return sn.tsItemListaServico.Item1710;
            else if (itemlista.Equals("17.11"))
                return sn.tsItemListaServico.Item1711;
            else if (itemlista.Equals("17.12"))
                return sn.tsItemListaServico.Item1712;
            else if (itemlista.Equals("17.13"))
                return sn.tsItemListaServico.Item1713;
            else if (itemlista.Equals("17.14"))
                return sn.tsItemListaServico.Item1714;
            else if (itemlista.Equals("17.15"))
                return sn.tsItemListaServico.Item1715;
            else if (itemlista.Equals("17.16"))
                return sn.tsItemListaServico.Item1716;
            else if (itemlista.Equals("17.17"))
                return sn.tsItemListaServico.Item1717;
            else if (itemlista.Equals("17.18"))
                return sn.tsItemListaServico.Item1718;
            else if (itemlista.Equals("17.19"))
                return sn.tsItemListaServico.Item1719;
            else if (itemlista.Equals("17.20"))
                return sn.tsItemListaServico.Item1720;
            else if (itemlista.Equals("17.21"))
                return sn.tsItemListaServico.Item1721;
            else if (itemlista.Equals("17.22"))
                return sn.tsItemListaServico.Item1722;
            else if (itemlista.Equals("17.23"))
                return sn.tsItemListaServico.Item1723;
            else if (itemlista.Equals("17.24"))
                return sn.tsItemListaServico.Item1724;
            else if (itemlista.Equals("18.01"))
                return sn.tsItemListaServico.Item1801;
            else if (itemlista.Equals("19.01"))
                return sn.tsItemListaServico.Item1901;
            else if (itemlista.Equals("20.01"))
                return sn.tsItemListaServico.Item2001;
            else if (itemlista.Equals("20.02"))
                return sn.tsItemListaServico.Item2002;
            else if (itemlista.Equals("20.03"))
                return sn.tsItemListaServico.Item2003;
            else if (itemlista.Equals("21.01"))
                return sn.tsItemListaServico.Item2101;
            else if (itemlista.Equals("22.01"))
                return sn.tsItemListaServico.Item2201;
            else if (itemlista.Equals("23.01"))
                return sn.tsItemListaServico.Item2301;
            else if (itemlista.Equals("24.01"))
                return sn.tsItemListaServico.Item2401;
            else if (itemlista.Equals("25.01"))
                return sn.tsItemListaServico.Item2501;
            else if (itemlista.Equals("25.02"))
                return sn.tsItemListaServico.Item2502;
            else if (itemlista.Equals("25.03"))
                return sn.tsItemListaServico.Item2503;
            else if (itemlista.Equals("25.04"))
                return sn.tsItemListaServico.Item2504;
            else if (itemlista.Equals("26.01"))
                return sn.tsItemListaServico.Item2601;
            else if (itemlista.Equals("27.01"))
                return sn.tsItemListaServico.Item2701;
            else if (itemlista.Equals("28.01"))
                return sn.tsItemListaServico.Item2801;
            else if (itemlista.Equals("29.01"))
                return sn.tsItemListaServico.Item2901;
            else if (itemlista.Equals("30.01"))
                return sn.tsItemListaServico.Item3001;
            else if (itemlista.Equals("31.01"))
                return sn.tsItemListaServico.Item3101;
            else if (itemlista.Equals("32.01"))
                return sn.tsItemListaServico.Item3201;
            else if (itemlista.Equals("33.01"))
                return sn.tsItemListaServico.Item3301;
            else if (itemlista.Equals("34.01"))
                return sn.tsItemListaServico.Item3401;
            else if (itemlista.Equals("35.01"))
                return sn.tsItemListaServico.Item3501;
            else if (itemlista.Equals("36.01"))
                return sn.tsItemListaServico.Item3601;
            else if (itemlista.Equals("37.01"))
                return sn.tsItemListaServico.Item3701;
            else if (itemlista.Equals("38.01"))
                return sn.tsItemListaServico.Item3801;
            else if (itemlista.Equals("39.01"))
                return sn.tsItemListaServico.Item3901;
            else if (itemlista.Equals("40.01"))
                return sn.tsItemListaServico.Item4001;
            else
                return sn.tsItemListaServico.Item0101;
        }

        /// <summary>
        /// Maps a state abbreviation to the sn enum, ignoring case through ToUpper. Every unlisted
        /// value, including "EX" and empty text, becomes DF, and null throws. SelecionaUF further
        /// down holds the same table and is the one the batch converters call.
        /// </summary>
        public sn.tsUf selecionaUF(string estado)
        {
            if (estado.ToUpper().Equals("AC"))
                return sn.tsUf.AC;
            else if (estado.ToUpper().Equals("AL"))
                return sn.tsUf.AL;
            else if (estado.ToUpper().Equals("AM"))
                return sn.tsUf.AM;
            else if (estado.ToUpper().Equals("AP"))
                return sn.tsUf.AP;
            else if (estado.ToUpper().Equals("BA"))
                return sn.tsUf.BA;
            else if (estado.ToUpper().Equals("CE"))
                return sn.tsUf.CE;
            else if (estado.ToUpper().Equals("DF"))
                return sn.tsUf.DF;
            else if (estado.ToUpper().Equals("ES"))
                return sn.tsUf.ES;
            else if (estado.ToUpper().Equals("GO"))
                return sn.tsUf.GO;
            else if (estado.ToUpper().Equals("MA"))
                return sn.tsUf.MA;
            else if (estado.ToUpper().Equals("MG"))
                return sn.tsUf.MG;
            else if (estado.ToUpper().Equals("MS"))
                return sn.tsUf.MS;
            else if (estado.ToUpper().Equals("MT"))
                return sn.tsUf.MT;
            else if (estado.ToUpper().Equals("PA"))
                return sn.tsUf.PA;
            else if (estado.ToUpper().Equals("PB"))
                return sn.tsUf.PB;
            else if (estado.ToUpper().Equals("PE"))
                return sn.tsUf.PE;
            else if (estado.ToUpper().Equals("PI"))
                return sn.tsUf.PI;
            else if (estado.ToUpper().Equals("PR"))
                return sn.tsUf.PR;
            else if (estado.ToUpper().Equals("RJ"))
                return sn.tsUf.RJ;
            else if (estado.ToUpper().Equals("RN"))
                return sn.tsUf.RN;
            else if (estado.ToUpper().Equals("RO"))
                return sn.tsUf.RO;
            else if (estado.ToUpper().Equals("RR"))
                return sn.tsUf.RR;
            else if (estado.ToUpper().Equals("RS"))
                return sn.tsUf.RS;
            else if (estado.ToUpper().Equals("SC"))
                return sn.tsUf.SC;
            else if (estado.ToUpper().Equals("SE"))
                return sn.tsUf.SE;
            else if (estado.ToUpper().Equals("SP"))
                return sn.tsUf.SP;
            else if (estado.ToUpper().Equals("TO"))
                return sn.tsUf.TO;
            else
                return sn.tsUf.DF;
        }

        /// <summary>
        /// Returns the number unchanged when FunGenericas.CarregaParamNumeroNotaPrefeitura reports
        /// true for the document. Otherwise it delegates to FunGenericas.retornaNumeroNfse.
        /// </summary>
        private string verificaNumeroNfseParam(string psCnpj, string psNumeroNfse)
        {
            if (FunGenericas.CarregaParamNumeroNotaPrefeitura(psCnpj))
            {
                return psNumeroNfse;
            }
            else
            {
                return FunGenericas.retornaNumeroNfse(psNumeroNfse);
            }
        }
        /// <summary>
        /// Turns the raw send reply into ABRASF EnviarLoteRpsResposta XML. A plain text search for
        /// ListaMensagemRetorno, which also matches ListaMensagemRetornoLote, selects the message
        /// path. Any other reply is treated as a receipt and must contain Protocolo and
        /// DataRecebimento elements. Either fragment is wrapped in a root element that carries the
        /// abrasf nfse namespace.
        /// </summary>
        private string ConverteEnviarLoteRpsResposta(string resp, string numeroLote)
        {
            string respostasintese = "";

            if (resp.Contains("ListaMensagemRetornoLote") || resp.Contains("ListaMensagemRetorno"))
            {
                respostasintese = ConverteListaMensagemRetorno(resp);
            }
            else
            {
                respostasintese = ConverteProtocolo(resp, numeroLote);
            }

            respostasintese = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + respostasintese + "</EnviarLoteRpsResposta>";

            return respostasintese;
        }

        /// <summary>
        /// Rebuilds a ListaMensagemRetorno fragment from the raw reply. GetElementsByTagName with
        /// one argument matches the qualified name, so only unprefixed MensagemRetorno elements are
        /// found. Their children are matched by local name and may carry a prefix. Mensagem and
        /// Correcao text is escaped with SecurityElement.Escape, while Codigo is copied as is. With
        /// no matching element, the result is an empty list.
        /// </summary>
        private string ConverteListaMensagemRetorno(string resp)
        {
            string resposta = "<ListaMensagemRetorno>";
            XmlDocument xmlresp = new XmlDocument();
            xmlresp.LoadXml(resp);

            XmlNodeList XmlLMR = xmlresp.GetElementsByTagName("MensagemRetorno");

            for (int i = 0; i < XmlLMR.Count; i++)
            {
                resposta += "<MensagemRetorno>";
                XmlNode itemLMR = XmlLMR[i];
                // Enumerating an XmlNode yields its child nodes, so each child is tested by name
                // and output follows the reply's order. Text or comment children match none of the
                // names and are skipped.
                foreach (XmlNode itemRetorno in itemLMR)
                {

                    if (itemRetorno.LocalName.Equals("Codigo"))
                    {
                        resposta += "<Codigo>" + itemRetorno.InnerText + "</Codigo>";
                    }
                    if (itemRetorno.LocalName.Equals("Mensagem"))
                    {
                        // This exact message text from the service is replaced with "Número RPS
                        // incorreto!". Any other wording, even with different spacing, passes
                        // through escaped.
                        if (itemRetorno.InnerText == "ERRO_500.000 At procedure 'SPD_GRAVA_NOTA_ELETRONICA' line: 117, col: 10")
                        {
                            resposta += "<Mensagem>Número RPS incorreto!</Mensagem>";
                        }
                        else
                        {
                            resposta += "<Mensagem>" + SecurityElement.Escape(itemRetorno.InnerText) + "</Mensagem>";
                        }
                    }
                    if (itemRetorno.LocalName.Equals("Correcao"))
                    {
                        resposta += "<Correcao>" + SecurityElement.Escape(itemRetorno.InnerText) + "</Correcao>";
                    }

                }
                resposta += "</MensagemRetorno>";

            }

            resposta += "</ListaMensagemRetorno>";

            return resposta;
        }

        /// <summary>
        /// Reads the receipt, records it and returns its fields as XML elements. The file
        /// controle/&lt;protocol&gt; gets the batch number as its only line, which
        /// BeltaroConsultarLoteRps later reads to find the lot. Both Protocolo and DataRecebimento
        /// must exist: the indexer returns null for a missing element, and reading InnerText on it
        /// throws.
        /// </summary>
        private string ConverteProtocolo(string resp, string numeroLote)
        {
            string nomeArq = "";

            XmlDocument xmlresp = new XmlDocument();
            xmlresp.LoadXml(resp);

            if (!Directory.Exists("controle"))
            {
                Directory.CreateDirectory("controle");
            }


            nomeArq = xmlresp.GetElementsByTagName("Protocolo")[0].InnerText;

            // Only the first Protocolo element's text becomes the file name. CaminhoNaPasta throws
            // when that text would resolve outside controle, e.g. text starting with "..\\". An
            // existing file with the same name is overwritten.
            StreamWriter fs = new StreamWriter(CaminhoNaPasta("controle", nomeArq));
            fs.WriteLine(numeroLote);
            fs.Close();


            // NumeroLote comes from the caller. DataRecebimento and Protocolo are copied from the
            // first matching elements of the reply.
            return "<NumeroLote>" + numeroLote + "</NumeroLote><DataRecebimento>" + xmlresp.GetElementsByTagName("DataRecebimento")[0].InnerText + "</DataRecebimento><Protocolo>" + xmlresp.GetElementsByTagName("Protocolo")[0].InnerText + "</Protocolo>";
        }

        /// <summary>
        /// Switch form of the list-code mapping, used by both batch converters. Matching is exact
        /// and case-sensitive on "NN.NN" strings: "14.01" gives Item1401, but "14.1" or " 14.01"
        /// give Item0101. A null string also reaches the default branch, so this method never
        /// throws and never reports an unknown code.
        /// </summary>
        public sn.tsItemListaServico RetornItemLista(string itemlista)
        {
            switch (itemlista)
            {
                case "01.01":
                    return sn.tsItemListaServico.Item0101;
                case "01.02":
                    return sn.tsItemListaServico.Item0102;
                case "01.03":
                    return sn.tsItemListaServico.Item0103;
                case "01.04":
                    return sn.tsItemListaServico.Item0104;
                case "01.05":
                    return sn.tsItemListaServico.Item0105;
                case "01.06":
                    return sn.tsItemListaServico.Item0106;
                case "01.07":
                    return sn.tsItemListaServico.Item0107;
                case "01.08":
                    return sn.tsItemListaServico.Item0108;
                case "02.01":
                    return sn.tsItemListaServico.Item0201;
                case "03.02":
                    return sn.tsItemListaServico.Item0302;
                case "03.03":
                    return sn.tsItemListaServico.Item0303;
                case "03.04":
                    return sn.tsItemListaServico.Item0304;
                case "03.05":
                    return sn.tsItemListaServico.Item0305;
                case "04.01":
                    return sn.tsItemListaServico.Item0401;
                case "04.02":
                    return sn.tsItemListaServico.Item0402;
                case "04.03":
                    return sn.tsItemListaServico.Item0403;
                case "04.04":
                    return sn.tsItemListaServico.Item0404;
                case "04.05":
                    return sn.tsItemListaServico.Item0405;
                case "04.06":
                    return sn.tsItemListaServico.Item0406;
                case "04.07":
                    return sn.tsItemListaServico.Item0407;
                case "04.08":
                    return sn.tsItemListaServico.Item0408;
                case "04.09":
                    return sn.tsItemListaServico.Item0409;
                case "04.10":
                    return sn.tsItemListaServico.Item0410;
                case "04.11":
                    return sn.tsItemListaServico.Item0411;
                case "04.12":
                    return sn.tsItemListaServico.Item0412;
                case "04.13":
                    return sn.tsItemListaServico.Item0413;
                case "04.14":
                    return sn.tsItemListaServico.Item0414;
                case "04.15":
                    return sn.tsItemListaServico.Item0415;
                case "04.16":
                    return sn.tsItemListaServico.Item0416;
                case "04.17":
                    return sn.tsItemListaServico.Item0417;
                case "04.18":
                    return sn.tsItemListaServico.Item0418;
                case "04.19":
                    return sn.tsItemListaServico.Item0419;
                case "04.20":
                    return sn.tsItemListaServico.Item0420;
                case "04.21":
                    return sn.tsItemListaServico.Item0421;
                case "04.22":
                    return sn.tsItemListaServico.Item0422;
                case "04.23":
                    return sn.tsItemListaServico.Item0423;
                case "05.01":
                    return sn.tsItemListaServico.Item0501;
                case "05.02":
                    return sn.tsItemListaServico.Item0502;
                case "05.03":
                    return sn.tsItemListaServico.Item0503;
                case "05.04":
                    return sn.tsItemListaServico.Item0504;
                case "05.05":
                    return sn.tsItemListaServico.Item0505;
                case "05.06":
                    return sn.tsItemListaServico.Item0506;
                case "05.07":
                    return sn.tsItemListaServico.Item0507;
                case "05.08":
                    return sn.tsItemListaServico.Item0508;
                case "05.09":
                    return sn.tsItemListaServico.Item0509;
                case "06.01":
                    return sn.tsItemListaServico.Item0601;
                case "06.02":
                    return sn.tsItemListaServico.Item0602;
                case "06.03":
                    return sn.tsItemListaServico.Item0603;
                case "06.04":
                    return sn.tsItemListaServico.Item0604;
                case "06.05":
                    return sn.tsItemListaServico.Item0605;
                case "07.01":
                    return sn.tsItemListaServico.Item0701;
                case "07.02":
                    return sn.tsItemListaServico.Item0702;
                case "07.03":
                    return sn.tsItemListaServico.Item0703;
                case "07.04":
                    return sn.tsItemListaServico.Item0704;
                case "07.05":
                    return sn.tsItemListaServico.Item0705;
                case "07.06":
                    return sn.tsItemListaServico.Item0706;
                case "07.07":
                    return sn.tsItemListaServico.Item0707;
                case "07.08":
                    return sn.tsItemListaServico.Item0708;
                case "07.09":
                    return sn.tsItemListaServico.Item0709;
                case "07.10":
                    return sn.tsItemListaServico.Item0710;
                case "07.11":
                    return sn.tsItemListaServico.Item0711;
                case "07.12":
                    return sn.tsItemListaServico.Item0712;
                case "07.13":
                    return sn.tsItemListaServico.Item0713;
                case "07.16":
                    return sn.tsItemListaServico.Item0716;
                case "07.17":
                    return sn.tsItemListaServico.Item0717;
                case "07.18":
                    return sn.tsItemListaServico.Item0718;
                case "07.19":
                    return sn.tsItemListaServico.Item0719;
                case "07.20":
                    return sn.tsItemListaServico.Item0720;
                case "07.21":
                    return sn.tsItemListaServico.Item0721;
                case "07.22":
                    return sn.tsItemListaServico.Item0722;
                case "08.01":
                    return sn.tsItemListaServico.Item0801;
                case "08.02":
                    return sn.tsItemListaServico.Item0802;
                case "09.01":
                    return sn.tsItemListaServico.Item0901;
                case "09.02":
                    return sn.tsItemListaServico.Item0902;
                case "09.03":
                    return sn.tsItemListaServico.Item0903;
                case "10.01":
                    return sn.tsItemListaServico.Item1001;
                case "10.02":
                    return sn.tsItemListaServico.Item1002;
                case "10.03":
                    return sn.tsItemListaServico.Item1003;
                case "10.04":
                    return sn.tsItemListaServico.Item1004;
                case "10.05":
                    return sn.tsItemListaServico.Item1005;
                case "10.06":
                    return sn.tsItemListaServico.Item1006;
                case "10.07":
                    return sn.tsItemListaServico.Item1007;
                case "10.08":
                    return sn.tsItemListaServico.Item1008;
                case "10.09":
                    return sn.tsItemListaServico.Item1009;
                case "10.10":
                    return sn.tsItemListaServico.Item1010;
                case "11.01":
                    return sn.tsItemListaServico.Item1101;
                case "11.02":
                    return sn.tsItemListaServico.Item1102;
                case "11.03":
                    return sn.tsItemListaServico.Item1103;
                case "11.04":
                    return sn.tsItemListaServico.Item1104;
                case "12.01":
                    return sn.tsItemListaServico.Item1201;
                case "12.02":
                    return sn.tsItemListaServico.Item1202;
                case "12.03":
                    return sn.tsItemListaServico.Item1203;
                case "12.04":
                    return sn.tsItemListaServico.Item1204;
                case "12.05":
                    return sn.tsItemListaServico.Item1205;
                case "12.06":
                    return sn.tsItemListaServico.Item1206;
                case "12.07":
                    return sn.tsItemListaServico.Item1207;
                case "12.08":
                    return sn.tsItemListaServico.Item1208;
                case "12.09":
                    return sn.tsItemListaServico.Item1209;
                case "12.10":
                    return sn.tsItemListaServico.Item1210;
                case "12.11":
                    return sn.tsItemListaServico.Item1211;
                case "12.12":
                    return sn.tsItemListaServico.Item1212;
                case "12.13":
                    return sn.tsItemListaServico.Item1213;
                case "12.14":
                    return sn.tsItemListaServico.Item1214;
                case "12.15":
                    return sn.tsItemListaServico.Item1215;
                case "12.16":
                    return sn.tsItemListaServico.Item1216;
                case "12.17":
                    return sn.tsItemListaServico.Item1217;
                case "13.02":
                    return sn.tsItemListaServico.Item1302;
                case "13.03":
                    return sn.tsItemListaServico.Item1303;
                case "13.04":
                    return sn.tsItemListaServico.Item1304;
                case "13.05":
                    return sn.tsItemListaServico.Item1305;
                case "14.01":
                    return sn.tsItemListaServico.Item1401;
                case "14.02":
                    return sn.tsItemListaServico.Item1402;
                case "14.03":
                    return sn.tsItemListaServico.Item1403;
                case "14.04":
                    return sn.tsItemListaServico.Item1404;
                case "14.05":
                    return sn.tsItemListaServico.Item1405;
                case "14.06":
                    return sn.tsItemListaServico.Item1406;
                case "14.07":
                    return sn.tsItemListaServico.Item1407;
                case "14.08":
                    return sn.tsItemListaServico.Item1408;
                case "14.09":
                    return sn.tsItemListaServico.Item1409;
                case "14.10":
                    return sn.tsItemListaServico.Item1410;
                case "14.11":
                    return sn.tsItemListaServico.Item1411;
                case "14.12":
                    return sn.tsItemListaServico.Item1412;
                case "14.13":
                    return sn.tsItemListaServico.Item1413;
                case "15.01":
                    return sn.tsItemListaServico.Item1501;
                case "15.02":
                    return sn.tsItemListaServico.Item1502;
                case "15.03":
                    return sn.tsItemListaServico.Item1503;
                case "15.04":
                    return sn.tsItemListaServico.Item1504;
                case "15.05":
                    return sn.tsItemListaServico.Item1505;
                case "15.06":
                    return sn.tsItemListaServico.Item1506;
                case "15.07":
                    return sn.tsItemListaServico.Item1507;
                case "15.08":
                    return sn.tsItemListaServico.Item1508;
                case "15.09":
                    return sn.tsItemListaServico.Item1509;
                case "15.10":
                    return sn.tsItemListaServico.Item1510;
                case "15.11":
                    return sn.tsItemListaServico.Item1511;
                case "15.12":
                    return sn.tsItemListaServico.Item1512;
                case "15.13":
                    return sn.tsItemListaServico.Item1513;
                case "15.14":
                    return sn.tsItemListaServico.Item1514;
                case "15.15":
                    return sn.tsItemListaServico.Item1515;
                case "15.16":
                    return sn.tsItemListaServico.Item1516;
                case "15.17":
                    return sn.tsItemListaServico.Item1517;
                case "15.18":
                    return sn.tsItemListaServico.Item1518;
                case "16.01":
                    return sn.tsItemListaServico.Item1601;
                case "17.01":
                    return sn.tsItemListaServico.Item1701;
                case "17.02":
                    return sn.tsItemListaServico.Item1702;
                case "17.03":
                    return sn.tsItemListaServico.Item1703;
                case "17.04":
                    return sn.tsItemListaServico.Item1704;
                case "17.05":
                    return sn.tsItemListaServico.Item1705;
                case "17.06":
                    return sn.tsItemListaServico.Item1706;
                case "17.08":
                    return sn.tsItemListaServico.Item1708;
                case "17.09":
                    return sn.tsItemListaServico.Item1709;
                case "17.10":
                    return sn.tsItemListaServico.Item1710;
                case "17.11":
                    return sn.tsItemListaServico.Item1711;
                case "17.12":
                    return sn.tsItemListaServico.Item1712;
                case "17.13":
                    return sn.tsItemListaServico.Item1713;
                case "17.14":
                    return sn.tsItemListaServico.Item1714;
                case "17.15":
                    return sn.tsItemListaServico.Item1715;
                case "17.16":
                    return sn.tsItemListaServico.Item1716;
                case "17.17":
                    return sn.tsItemListaServico.Item1717;
                case "17.18":
                    return sn.tsItemListaServico.Item1718;
                case "17.19":
                    return sn.tsItemListaServico.Item1719;
                case "17.20":
                    return sn.tsItemListaServico.Item1720;
                case "17.21":
                    return sn.tsItemListaServico.Item1721;
                case "17.22":
                    return sn.tsItemListaServico.Item1722;
                case "17.23":
                    return sn.tsItemListaServico.Item1723;
                case "17.24":
                    return sn.tsItemListaServico.Item1724;
                case "18.01":
                    return sn.tsItemListaServico.Item1801;
                case "19.01":
                    return sn.tsItemListaServico.Item1901;
                case "20.01":
                    return sn.tsItemListaServico.Item2001;
                case "20.02":
                    return sn.tsItemListaServico.Item2002;
                case "20.03":
                    return sn.tsItemListaServico.Item2003;
                case "21.01":
                    return sn.tsItemListaServico.Item2101;
                case "22.01":
                    return sn.tsItemListaServico.Item2201;
                case "23.01":
                    return sn.tsItemListaServico.Item2301;
                case "24.01":
                    return sn.tsItemListaServico.Item2401;
                case "25.01":
                    return sn.tsItemListaServico.Item2501;
                case "25.02":
                    return sn.tsItemListaServico.Item2502;
                case "25.03":
                    return sn.tsItemListaServico.Item2503;
                case "25.04":
                    return sn.tsItemListaServico.Item2504;
                case "26.01":
                    return sn.tsItemListaServico.Item2601;
                case "27.01":
                    return sn.tsItemListaServico.Item2701;
                case "28.01":
                    return sn.tsItemListaServico.Item2801;
                case "29.01":
                    return sn.tsItemListaServico.Item2901;
                case "30.01":
                    return sn.tsItemListaServico.Item3001;
                case "31.01":
                    return sn.tsItemListaServico.Item3101;
                case "32.01":
                    return sn.tsItemListaServico.Item3201;
                case "33.01":
                    return sn.tsItemListaServico.Item3301;
                case "34.01":
                    return sn.tsItemListaServico.Item3401;
                case "35.01":
                    return sn.tsItemListaServico.Item3501;
                case "36.01":
                    return sn.tsItemListaServico.Item3601;
                case "37.01":
                    return sn.tsItemListaServico.Item3701;
                case "38.01":
                    return sn.tsItemListaServico.Item3801;
                case "39.01":
                    return sn.tsItemListaServico.Item3901;
                case "40.01":
                    return sn.tsItemListaServico.Item4001;
                // Codes absent from the table, such as "07.14", land here together with null
                // input.
                default:
                    return sn.tsItemListaServico.Item0101;
            }
        }

        /// <summary>
        /// State mapping used by the batch converters for national addresses. Matching ignores
        /// case, so "sp" gives SP, and every unknown value falls back to DF. Null input throws on
        /// ToUpper.
        /// </summary>
        public sn.tsUf SelecionaUF(string estado)
        {
            if (estado.ToUpper().Equals("AC"))
                return sn.tsUf.AC;
            else if (estado.ToUpper().Equals("AL"))
                return sn.tsUf.AL;
            else if (estado.ToUpper().Equals("AM"))
                return sn.tsUf.AM;
            else if (estado.ToUpper().Equals("AP"))
                return sn.tsUf.AP;
            else if (estado.ToUpper().Equals("BA"))
                return sn.tsUf.BA;
            else if (estado.ToUpper().Equals("CE"))
                return sn.tsUf.CE;
            else if (estado.ToUpper().Equals("DF"))
                return sn.tsUf.DF;
            else if (estado.ToUpper().Equals("ES"))
                return sn.tsUf.ES;
            else if (estado.ToUpper().Equals("GO"))
                return sn.tsUf.GO;
            else if (estado.ToUpper().Equals("MA"))
                return sn.tsUf.MA;
            else if (estado.ToUpper().Equals("MG"))
                return sn.tsUf.MG;
            else if (estado.ToUpper().Equals("MS"))
                return sn.tsUf.MS;
            else if (estado.ToUpper().Equals("MT"))
                return sn.tsUf.MT;
            else if (estado.ToUpper().Equals("PA"))
                return sn.tsUf.PA;
            else if (estado.ToUpper().Equals("PB"))
                return sn.tsUf.PB;
            else if (estado.ToUpper().Equals("PE"))
                return sn.tsUf.PE;
            else if (estado.ToUpper().Equals("PI"))
                return sn.tsUf.PI;
            else if (estado.ToUpper().Equals("PR"))
                return sn.tsUf.PR;
            else if (estado.ToUpper().Equals("RJ"))
                return sn.tsUf.RJ;
            else if (estado.ToUpper().Equals("RN"))
                return sn.tsUf.RN;
            else if (estado.ToUpper().Equals("RO"))
                return sn.tsUf.RO;
            else if (estado.ToUpper().Equals("RR"))
                return sn.tsUf.RR;
            else if (estado.ToUpper().Equals("RS"))
                return sn.tsUf.RS;
            else if (estado.ToUpper().Equals("SC"))
                return sn.tsUf.SC;
            else if (estado.ToUpper().Equals("SE"))
                return sn.tsUf.SE;
            else if (estado.ToUpper().Equals("SP"))
                return sn.tsUf.SP;
            else if (estado.ToUpper().Equals("TO"))
                return sn.tsUf.TO;
            else
                return sn.tsUf.DF;
        }

        /// <summary>
        /// Posts a SOAP envelope and returns the response body as text. The envelope always names
        /// ConsultarNfseRpsEnvio and wraps a fixed 2.04 header and the xml argument in CDATA
        /// blocks, so xml must not contain the "]]&gt;" sequence. The request timeout comes from
        /// the Timeout complement configured for cnpj. Network failures and non-success HTTP
        /// statuses surface as WebException from GetRequestStream or GetResponse.
        /// </summary>
        private string Transmite(string url, X509Certificate2 certificado, string operacao, string xml, String cnpj)
        {
            // This protocol setting and the callback added below are static ServicePointManager
            // state. They apply to every later request in the process, and each call to this
            // method adds one more handler to the callback.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
            // The added delegate accepts a server certificate only when no SSL policy error was
            // reported.
            ServicePointManager.ServerCertificateValidationCallback += delegate (Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            // The client certificate is attached only for https URLs. A plain http URL is
            // requested without one.
            if (url.ToLower().StartsWith("https"))
            {
                webRequest.ClientCertificates.Add(certificado);
            }

            webRequest.Method = "POST";
            webRequest.ContentType = "text/xml;charset=UTF-8";

            string soap = @"<soapenv:Envelope xmlns:nfse=""http://nfse.abrasf.org.br"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/""><soapenv:Header/><soapenv:Body><nfse:ConsultarNfseRpsEnvio><nfseCabecMsg><![CDATA[<?xml version=""1.0"" encoding=""utf-8""?><cabecalho versao=""2.04"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns=""http://www.abrasf.org.br/nfse.xsd""> <versaoDados>2.04</versaoDados></cabecalho>]]></nfseCabecMsg><nfseDadosMsg><![CDATA[<?xml version=""1.0"" encoding=""UTF-8""?> " +
                xml + @"]]></nfseDadosMsg></nfse:ConsultarNfseRpsEnvio></soapenv:Body></soapenv:Envelope>";

            nfsecomum.Log.WriteLine("SOAP\r\n" + soap);

            //Alterado timeout para que a conexão nao falhe na primeira tentativa
            string timeout = FunGenericas.BuscaComplementosConfigurador(cnpj, "Timeout").Trim();
            int numTimeout = 0;
            Int32.TryParse(timeout, out numTimeout);
            // Only values above 100 are applied, read as seconds: "180" becomes 180000 ms.
            // HttpWebRequest already defaults to 100000 ms, so smaller, empty or non-numeric
            // settings keep that default (TryParse leaves 0 for non-numeric text).
            if (numTimeout > 100)
            {
                int origTimeout = webRequest.Timeout;
                webRequest.Timeout = numTimeout * 1000;
                nfsecomum.Log.WriteLine("Timeout alterado de " + origTimeout + " para: " + webRequest.Timeout);
            }

            UTF8Encoding encoding = new UTF8Encoding();
            byte[] bytes = encoding.GetBytes(soap);

            // ContentLength is the UTF-8 byte count, which exceeds the character count when the
            // text has accented letters. It must be set before GetRequestStream is called.
            webRequest.ContentLength = bytes.Length;
            Stream outputStream = webRequest.GetRequestStream();
            outputStream.Write(bytes, 0, bytes.Length);
            outputStream.Close();

            // GetResponse throws WebException for HTTP error statuses, so a SOAP fault sent with
            // status 500 arrives as an exception, not as returned text.
            WebResponse webResponse = webRequest.GetResponse();//chamada da prefeitura
            StreamReader responseReader = new StreamReader(webResponse.GetResponseStream());

            string returnValue = responseReader.ReadToEnd();
            responseReader.Close();

            return returnValue;
        }

        /// <summary>
        /// Builds a ConsultarLoteRpsResposta from stored XML, locating elements by local name in
        /// any namespace. When a NumeroLote element exists, it emits Situacao 4 with one CompNfse
        /// built from the first Numero, CodigoVerificacao, DataEmissao, Serie and Tipo, the second
        /// Numero, and Status 0. Otherwise the text of a return element becomes an E99 message with
        /// Situacao 1; with no such element the result is empty. Any exception produces an E97
        /// message list.
        /// </summary>
        public String ConverteConsultarLoteRpsRespostaOrig(String respostasintese, nfsetipos.BeltaroConsultarLoteRpsEnvio envio)
        {
            String resposta = "";

            try
            {
                XmlDocument xmlResposta = new XmlDocument();
                XmlNodeList NumeroLote = null;
                XmlNodeList numero = null;
                XmlNodeList serie = null;
                XmlNodeList tipo = null;
                XmlNodeList NumeroNfse = null;
                XmlNodeList DataEmissao = null;
                XmlNodeList codigoVerificacao = null;

                xmlResposta.LoadXml(respostasintese);
                NumeroLote = xmlResposta.GetElementsByTagName("NumeroLote", "*");
                numero = xmlResposta.GetElementsByTagName("Numero", "*");
                serie = xmlResposta.GetElementsByTagName("Serie", "*");
                tipo = xmlResposta.GetElementsByTagName("Tipo", "*");
                NumeroNfse = xmlResposta.GetElementsByTagName("Numero", "*");
                DataEmissao = xmlResposta.GetElementsByTagName("DataEmissao", "*");
                codigoVerificacao = xmlResposta.GetElementsByTagName("CodigoVerificacao", "*");

                // Takes the first ten characters of the first DataEmissao, the date part of an ISO
                // date-time. The value is reused with "T00:00:00" for both the RPS date and
                // Competencia. A DataEmissao shorter than ten characters throws and ends in the
                // E97 branch.
                var dataEmLote = DataEmissao.Count > 0 ? DataEmissao[0].InnerText.Substring(0, 10).Trim() : "";
                // Whether a NumeroLote element exists decides between the NFS-e layout and the
                // message layout. Its value is not copied into the output.
                if (NumeroLote != null && NumeroLote.Count > 0)//se tem retorno
                {
                    // NumeroNfse and numero both list every Numero element in document order. The
                    // layout takes the first as the NFS-e number and the second as the RPS number,
                    // so numero[1] must exist; a missing element makes the indexer return null and
                    // InnerText throw into the catch.
                    resposta = @"<ConsultarLoteRpsResposta xmlns=""http://www.abrasf.org.br/nfse.xsd"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" " +
                                "xsi:schemaLocation=\"nfse.xsd\"><Situacao>4</Situacao><ListaNfse>\n" +
                                "<CompNfse><Nfse><InfNfse>" +
                                "<Numero>" + NumeroNfse[0].InnerText + "</Numero>" +
                                "<CodigoVerificacao>" + codigoVerificacao[0].InnerText + "</CodigoVerificacao>" +
                                "<DataEmissao>" + DataEmissao[0].InnerText + "</DataEmissao>" +
                                "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico>" +
                                    "<Rps>" +
                                        "<IdentificacaoRps>" +
                                            "<Numero>" + numero[1].InnerText + "</Numero>" +
                                            "<Serie>" + serie[0].InnerText + "</Serie>" +
                                            "<Tipo>" + tipo[0].InnerText + "</Tipo></IdentificacaoRps>" +
                                            "<DataEmissao>" + dataEmLote + "T00:00:00</DataEmissao>" +
                                            " <Status>0</Status></Rps>" +
                                        "<Competencia>" + dataEmLote + "T00:00:00</Competencia>" +
                                    "</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico>" +
                                "</InfNfse></Nfse></CompNfse></ListaNfse></ConsultarLoteRpsResposta>";
                }
                else // se nao tem notas pegar mensagen retorno
                {
                    // Each return element overwrites resposta, so when there are several, only the
                    // last one's text remains.
                    XmlNodeList retornos = xmlResposta.GetElementsByTagName("return","*");
                    foreach (XmlNode retorno in retornos)
                    {
                        resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>1</Situacao>" +
                          "<ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + retorno.InnerText + "</Mensagem>" +
                          "<Correcao></Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                    } 
                }

            }
            catch (Exception ex)
            {
                // Any failure inside the try ends here, including malformed XML in
                // respostasintese. The result is an E97 message list without a Situacao element.
                resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E97</Codigo><Mensagem>" +
                ex.Message + "</Mensagem></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
            }

            return resposta;
        }

        /// <summary>
        /// Builds a ConsultarNfseRpsResposta from stored XML. If any element with local name Numero
        /// exists, the first Numero, CodigoVerificacao, DataEmissao, Serie and Tipo fill a single
        /// CompNfse with Status 1. Otherwise, Codigo and Mensagem elements are paired by index into
        /// a message list, with an E999 entry first when there is no MensagemRetorno element. Parse
        /// errors and missing elements are caught and reported as an E99 message carrying the
        /// exception text.
        /// </summary>
        public String ConverteConsultarNfseRpsRespostaOrig(String respostasintese, nfsetipos.BeltaroConsultarNfseRpsEnvio envio)
        {
            String resposta = "";
            XmlDocument xmlResposta = new XmlDocument();

            string notas = "";

            try
            {
                xmlResposta.LoadXml(respostasintese);

                XmlNodeList listaMsgRetorno = xmlResposta.GetElementsByTagName("ListaMensagemRetorno", "*");

                if (listaMsgRetorno == null && listaMsgRetorno.Count == 0)
                {
                    listaMsgRetorno = xmlResposta.GetElementsByTagName("MensagemRetorno", "*");
                }

                Log.WriteLine("Resposta convertida: \n" + resposta);

                XmlNodeList DataRecebimento = null;
                XmlNodeList numero = null;
                XmlNodeList serie = null;
                XmlNodeList tipo = null;
                XmlNodeList codigoVerificacao = null;
                XmlNodeList itemIdentificacao = null;

                string numeroRps = "";

                xmlResposta.LoadXml(respostasintese);
                DataRecebimento = xmlResposta.GetElementsByTagName("DataEmissao", "*");
                numero = xmlResposta.GetElementsByTagName("Numero", "*");
                serie = xmlResposta.GetElementsByTagName("Serie", "*");
                tipo = xmlResposta.GetElementsByTagName("Tipo", "*");
                codigoVerificacao = xmlResposta.GetElementsByTagName("CodigoVerificacao", "*");

                // Same date handling as the lot conversion: the first ten characters of the first
                // DataEmissao, reused with T00:00:00. A shorter value throws into the catch.
                var dateEmissao = DataRecebimento.Count > 0 ? DataRecebimento[0].InnerText.Substring(0, 10).Trim() : "";

                resposta = "";

                itemIdentificacao = xmlResposta.GetElementsByTagName("IdentificacaoRps", "*");

                // The loop keeps the first child of the last IdentificacaoRps in document order,
                // and that child's text is used as the RPS number. With no IdentificacaoRps,
                // numeroRps stays empty.
                foreach (XmlNode item in itemIdentificacao)
                {
                    numeroRps = item.ChildNodes.Item(0).InnerText;
                }

                // The choice rests on whether at least one element with local name Numero exists
                // anywhere in the document.
                if (numero != null && numero.Count > 0) //Se tem retorno
                {
                    resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><CompNfse><Nfse><InfNfse>" +
                         "<Numero>" + numero[0].InnerText + "</Numero>" +
                         "<CodigoVerificacao>" + codigoVerificacao[0].InnerText + "</CodigoVerificacao>" +
                         "<DataEmissao>" + DataRecebimento[0].InnerText + "</DataEmissao>" +
                         "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps>" +
                         "<Numero>" + numeroRps + "</Numero>" + //numero retornado na consulta e nao o numero da nota
                         "<Serie>" + serie[0].InnerText + "</Serie>" +
                         "<Tipo>" + tipo[0].InnerText + "</Tipo></IdentificacaoRps>" +
                         "<DataEmissao>" + dateEmissao + "T00:00:00</DataEmissao>" +
                         "<Status>1</Status></Rps><Competencia>" + dateEmissao + "T00:00:00</Competencia>" +
                         "</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ConsultarNfseRpsResposta>";
                }
                else
                {
                    if (numero == null || numero.Count == 0) //Recebe retorno de erro
                    {
                        notas = "";

                        // Message elements are matched by local name, so prefixed and unprefixed
                        // forms are both found.
                        listaMsgRetorno = xmlResposta.GetElementsByTagName("MensagemRetorno", "*");

                        // The E999 entry is added only when no MensagemRetorno exists. Any
                        // Codigo/Mensagem pairs found below are still appended after it.
                        if (listaMsgRetorno.Count == 0)
                        {
                            notas = "<MensagemRetorno><Codigo>E999</Codigo><Mensagem>Resposta da Prefeitura retornada vazia</Mensagem><Correcao>" +
                                "Verefique se os campos enviados estão com o número corretos de caracteres a ser enviados!" +
                                "</Correcao></MensagemRetorno>";
                        }

                        XmlNodeList codigos = xmlResposta.GetElementsByTagName("Codigo", "*");
                        XmlNodeList mensagens = xmlResposta.GetElementsByTagName("Mensagem", "*");
                        XmlNodeList correcoes = xmlResposta.GetElementsByTagName("correcao", "*");

                        // Codes and messages are paired by position across the whole document.
                        // When there are more Codigo than Mensagem elements, the missing message
                        // is null and reading its InnerText throws into the catch.
                        for (int i = 0; i < codigos.Count; i++)
                        {
                            notas = notas + "<MensagemRetorno>" +
                                      "<Codigo>" + codigos[i].InnerText + "</Codigo>" +
                                      "<Mensagem>" + mensagens[i].InnerText + "</Mensagem>" +
                                "</MensagemRetorno>";
                            Log.WriteLine("RESP " + notas);
                        }
                    }
                    else
                    {
                        notas = "<MensagemRetorno><Codigo>E999</Codigo><Mensagem>Lote ainda não processado.</Mensagem><Correcao>" +
                    "Realize a Consulta do Lote mais tarde!" +
                    "</Correcao></MensagemRetorno>";
                    }

                    resposta = "<ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                        "<ListaMensagemRetorno>" +
                        notas +
                        "</ListaMensagemRetorno></ConsultarNfseRpsResposta>";
                }

            }
            catch (Exception ex)
            {
                Log.WriteLine("Nota com erro 2: catch " + ex.Message);
                // The log line above records only ex.Message. The response carries ex.ToString,
                // which adds the exception type and stack trace.
                resposta = "<ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                  "<ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + ex.ToString() +
                  "</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao>" +
                  "</MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>";
            }

            return resposta;
        }

        /// <summary>
        /// Resolves nome inside pasta and throws for anything outside it. Both paths are made
        /// absolute against the current directory. The base gets exactly one trailing separator, so
        /// a sibling such as controle2 does not count as inside controle. Comparison ignores case.
        /// Example: pasta "controle" with nome "..\\x" resolves beside controle and throws
        /// UnauthorizedAccessException, while nome "1234" returns &lt;cwd&gt;\\controle\\1234.
        /// </summary>
        private static string CaminhoNaPasta(string pasta, string nome)
        {
            string baseFull = Path.GetFullPath(pasta).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // An absolute nome replaces pasta in Path.Combine, so it passes the check below only
            // when it already lies under the folder.
            string full = Path.GetFullPath(Path.Combine(pasta, nome));
            if (!full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Arquivo " + nome + " fora da pasta " + pasta);
            }
            return full;
        }

        /// <summary>
        /// Drops the first four characters from strings longer than nine: "999900000042" (12 chars)
        /// gives "00000042", while "000000042" (9 chars) is returned unchanged. Null throws on
        /// Length.
        /// </summary>
        private string FormataNumero(string psnumero)
        {
            if (psnumero.Length > 9)
            {
                return psnumero.Substring(4);
            }
            else
            {
                return psnumero;
            }
        }

    }
}
