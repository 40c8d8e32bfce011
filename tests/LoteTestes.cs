/*
 * Covers sending the sample lot of RPS 101 and 102, the lot and RPS queries made through the
 * plugin, and the control files the plugin writes under controle in the test's folder. Queries
 * work only after a send in the same test. The server has no lot or RPS query operation, and
 * without those files the plugin answers with code 99.
 */
using System.IO;
using nfsetipos;
using Xunit;

namespace tests
{
    public class LoteTestes : Ambiente
    {
        private const string CNPJ = "11222333000181";

        private string ConsultarLote(BeltaroConsultarLoteRpsEnvio envio)
        {
            string resposta = "";
            plugin.BeltaroConsultarLoteRps(envio, servidor.Url, certificado, ref resposta);
            return resposta;
        }

        private string ConsultarRps(string amostra)
        {
            string resposta = "";
            plugin.BeltaroConsultarNfseRps(Amostra<BeltaroConsultarNfseRpsEnvio>(amostra), servidor.Url, certificado, ref resposta);
            return resposta;
        }

        [Fact]
        public void EnviaLoteDeDoisRps()
        {
            string resposta = Enviar(Amostra<BeltaroEnviarLoteRpsEnvio>("enviar.xml"));

            // The server answers with EnviarLoteRpsSincronoResposta, and the plugin returns it
            // under an EnviarLoteRpsResposta root with nothing before it.
            Assert.StartsWith("<EnviarLoteRpsResposta", resposta);
            Assert.Equal(new[] { "1" }, Valores(resposta, "NumeroLote"));
            // The protocol is 1 because each test gets a new server, whose counter starts at 0 and
            // rises once per accepted lot.
            Assert.Equal(new[] { "1" }, Valores(resposta, "Protocolo"));
            Assert.NotEmpty(Valores(resposta, "DataRecebimento")[0]);
        }

        [Fact]
        public void LoteComRpsJaEnviadoTrazAsMensagensDoServico()
        {
            Enviar(Amostra<BeltaroEnviarLoteRpsEnvio>("enviar.xml"));
            string resposta = Enviar(Amostra<BeltaroEnviarLoteRpsEnvio>("enviar.xml"));

            // The server checks every RPS before issuing any note. A repeated lot therefore gets
            // no protocol and one E10 per RPS, in lot order.
            Assert.Empty(Valores(resposta, "Protocolo"));
            Assert.Equal(new[] { "E10", "E10" }, Valores(resposta, "Codigo"));
            Assert.Contains("RPS 102", Valores(resposta, "Mensagem")[1]);
        }

        [Fact]
        public void ConsultaOLotePeloProtocolo()
        {
            string protocolo = Valores(Enviar(Amostra<BeltaroEnviarLoteRpsEnvio>("enviar.xml")), "Protocolo")[0];
            BeltaroConsultarLoteRpsEnvio envio = Amostra<BeltaroConsultarLoteRpsEnvio>("consultarlote.xml");
            envio.ConsultarLoteRpsEnvio.Protocolo = protocolo;

            string resposta = ConsultarLote(envio);

            // Expects NFS-e 1 for RPS 101, with the verification code equal to the one in the
            // control file.
            Assert.Equal(new[] { "4" }, Valores(resposta, "Situacao"));
            Assert.Equal(new[] { "1", "101" }, Valores(resposta, "Numero"));
            Assert.Equal(Valores(File.ReadAllText("controle/" + CNPJ + ".1"), "CodigoVerificacao")[0], Valores(resposta, "CodigoVerificacao")[0]);
        }

        [Fact]
        public void ConsultaANfseDeCadaRps()
        {
            Enviar(Amostra<BeltaroEnviarLoteRpsEnvio>("enviar.xml"));

            Assert.Equal(new[] { "1", "101" }, Valores(ConsultarRps("consultarrps101.xml"), "Numero"));
            Assert.Equal(new[] { "2", "102" }, Valores(ConsultarRps("consultarrps102.xml"), "Numero"));
        }

        [Fact]
        public void ConsultasSemArquivoDeControleDevolvemErro()
        {
            BeltaroConsultarLoteRpsEnvio lote = Amostra<BeltaroConsultarLoteRpsEnvio>("consultarlote.xml");
            // Nothing was sent here, so no control file exists. 99 is not one of the server's E
            // codes, so it comes from the plugin.
            Assert.Equal(new[] { "99" }, Valores(ConsultarLote(lote), "Codigo"));

            // With this protocol the plugin reports situação 3 and a not-found message about the
            // lotes folder instead of code 99.
            lote.ConsultarLoteRpsEnvio.Protocolo = "2026.1";
            string resposta = ConsultarLote(lote);
            Assert.Equal(new[] { "3" }, Valores(resposta, "Situacao"));
            Assert.Contains("não encontrado na pasta lotes", resposta);

            Assert.Equal(new[] { "99" }, Valores(ConsultarRps("consultarrps101.xml"), "Codigo"));
        }

        [Fact]
        public void OServicoRecebeORpsComoOPluginConverte()
        {
            BeltaroEnviarLoteRpsEnvio envio = Amostra<BeltaroEnviarLoteRpsEnvio>("enviar.xml");
            // Changes only RPS 101 to see how the plugin converts these values. RPS 102 stays as
            // in the sample.
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.ItemListaServico = "99.99";
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.ExigibilidadeISS = 6;
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Tomador.Endereco.Uf = "EX";
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.CodigoPais = "1058";
            Enviar(envio);

            string rps101 = File.ReadAllText("controle/" + CNPJ + ".101");
            // In the control file for RPS 101, the item is 01.01, not the 99.99 set above. Uf EX
            // with CodigoPais 1058 comes out as EnderecoExterior.
            Assert.Equal(new[] { "01.01" }, Valores(rps101, "ItemListaServico"));
            Assert.Equal(new[] { "1058" }, Valores(rps101, "EnderecoExterior"));
            Assert.Equal(new[] { "3550308" }, Valores(rps101, "MunicipioIncidencia"));
            Assert.Equal(new[] { "1133334444" }, Valores(rps101, "Telefone"));
            Assert.Equal(new[] { "contato@cliente.exemplo" }, Valores(rps101, "Email"));

            string rps102 = File.ReadAllText("controle/" + CNPJ + ".102");
            // The unchanged RPS 102 keeps its item and Uf, and unlike RPS 101 it has no
            // MunicipioIncidencia or Telefone.
            Assert.Equal(new[] { "17.01" }, Valores(rps102, "ItemListaServico"));
            Assert.Equal(new[] { "RJ" }, Valores(rps102, "Uf"));
            Assert.Empty(Valores(rps102, "MunicipioIncidencia"));
            Assert.Empty(Valores(rps102, "Telefone"));
            Assert.Equal(new[] { "maria@exemplo.com" }, Valores(rps102, "Email"));
        }
    }
}
