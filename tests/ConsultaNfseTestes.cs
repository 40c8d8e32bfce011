/*
 * ConsultaNfseTestes sends the sample lot to the in-memory server and queries NFS-e by number
 * range through the plugin. It checks the notes found, and that an empty range returns the
 * service's own message. ConversoresTestes needs no server: it deserializes hand-written ABRASF
 * XML into the nfse_tallano types and checks that the plugin's converters carry either the notes
 * or the messages into the common response types.
 */
using System.IO;
using System.Xml.Serialization;
using nfsetipos;
using plugins;
using Xunit;
using sn = nfse_tallano;

namespace tests
{
    public class ConsultaNfseTestes : Ambiente
    {
        /// <summary>
        /// Starts from the sample query and overrides only the range bounds, which are strings in
        /// these types.
        /// </summary>
        private string ConsultarFaixa(string inicial, string final)
        {
            BeltaroConsultarNfseEnvio envio = Amostra<BeltaroConsultarNfseEnvio>("consultarnfse.xml");
            envio.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial = inicial;
            envio.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal = final;
            string resposta = "";
            plugin.BeltaroConsultarNfse(envio, servidor.Url, certificado, ref resposta);
            return resposta;
        }

        [Fact]
        public void ConsultaNfsePorFaixa()
        {
            Enviar(Amostra<BeltaroEnviarLoteRpsEnvio>("enviar.xml"));

            string resposta = ConsultarFaixa("1", "2");

            // Numero appears twice per note: first the NFS-e number, then the RPS number inside
            // the declaration. This reads as NFS-e 1 from RPS 101 and NFS-e 2 from RPS 102,
            // because the server numbers each prestador's notes from 1.
            Assert.Equal(new[] { "1", "101", "2", "102" }, Valores(resposta, "Numero"));
            Assert.Equal(new[] { "A", "A" }, Valores(resposta, "Serie"));
            Assert.Equal(new[] { "2", "2" }, Valores(resposta, "OptanteSimplesNacional"));
            Assert.Equal(new[] { "2", "2" }, Valores(resposta, "IncentivoFiscal"));
            // The verification code in the reply must equal the one saved in the control file the
            // plugin wrote when sending.
            Assert.Equal(Valores(File.ReadAllText("controle/11222333000181.1"), "CodigoVerificacao")[0], Valores(resposta, "CodigoVerificacao")[0]);
        }

        [Fact]
        public void FaixaSemNfseTrazAsMensagensDoServico()
        {
            Enviar(Amostra<BeltaroEnviarLoteRpsEnvio>("enviar.xml"));

            // Only notes 1 and 2 exist, so the server finds nothing from 10 to 20 and answers with
            // E20, which the plugin must pass on.
            string resposta = ConsultarFaixa("10", "20");

            Assert.Empty(Valores(resposta, "CompNfse"));
            Assert.Equal(new[] { "E20" }, Valores(resposta, "Codigo"));
        }
    }

    public class ConversoresTestes
    {
        /// <summary>
        /// One note, NFS-e 7 for RPS 55, with no namespace of its own. Le puts it under a root
        /// whose default ABRASF namespace the children inherit.
        /// </summary>
        private const string COMPNFSE = "<CompNfse><Nfse><InfNfse><Numero>7</Numero><CodigoVerificacao>AB12</CodigoVerificacao><DataEmissao>2026-12-14T10:00:00</DataEmissao>" +
            "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>55</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps>" +
            "<DataEmissao>2026-12-14T09:00:00</DataEmissao><Status>1</Status></Rps><Competencia>2026-12-01T00:00:00</Competencia></InfDeclaracaoPrestacaoServico>" +
            "</DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse>";
        private const string MENSAGENS = "<ListaMensagemRetorno><MensagemRetorno><Codigo>E4</Codigo><Mensagem>Lote em processamento</Mensagem></MensagemRetorno></ListaMensagemRetorno>";

        private static T Le<T>(string raiz, string conteudo)
        {
            string xml = "<" + raiz + " xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + conteudo + "</" + raiz + ">";
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }

        [Fact]
        public void ConverteRespostasComNotaOuMensagens()
        {
            plugin_tallano plugin = new plugin_tallano();

            ConsultarLoteRpsResposta lote = plugin.ConverteConsultarLoteRpsResposta(Le<sn.ConsultarLoteRpsResposta>("ConsultarLoteRpsResposta", "<ListaNfse>" + COMPNFSE + COMPNFSE + "</ListaNfse>"));
            tcInfNfse nfse = ((ConsultarLoteRpsRespostaListaNfse)lote.Item).CompNfse[0].Nfse.InfNfse;
            // Situacao is 4 when the reply holds notes and 3 when it holds only messages. Item
            // then holds either the note list or ListaMensagemRetorno.
            Assert.Equal(4, lote.Situacao);
            Assert.Equal(2, ((ConsultarLoteRpsRespostaListaNfse)lote.Item).CompNfse.Length);
            Assert.Equal("7", nfse.Numero);
            Assert.Equal("AB12", nfse.CodigoVerificacao);
            Assert.Equal("55", nfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero);
            // Month 12 comes from Competencia in COMPNFSE, which shows the field is read as a
            // date, not just copied as text.
            Assert.Equal(12, nfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Competencia.Month);

            lote = plugin.ConverteConsultarLoteRpsResposta(Le<sn.ConsultarLoteRpsResposta>("ConsultarLoteRpsResposta", MENSAGENS));
            Assert.Equal(3, lote.Situacao);
            Assert.Equal("E4", ((ListaMensagemRetorno)lote.Item).MensagemRetorno[0].Codigo);

            // This reply holds a single CompNfse rather than a list, so Item is a tcCompNfse.
            ConsultarNfseRpsResposta rps = plugin.ConverteConsultarNfseRpsResposta(Le<sn.ConsultarNfseRpsResposta>("ConsultarNfseRpsResposta", COMPNFSE));
            Assert.Equal("7", ((tcCompNfse)rps.Item).Nfse.InfNfse.Numero);

            rps = plugin.ConverteConsultarNfseRpsResposta(Le<sn.ConsultarNfseRpsResposta>("ConsultarNfseRpsResposta", MENSAGENS));
            Assert.Equal("Lote em processamento", ((ListaMensagemRetorno)rps.Item).MensagemRetorno[0].Mensagem);
        }
    }
}
