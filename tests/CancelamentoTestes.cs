/*
 * Sends the sample lot, then cancels its first note through the plugin. By default the number
 * 202600000001 from the request reaches the server as 1, so the first cancel succeeds and a second
 * one finds the note already cancelled.
 */
using System.IO;
using nfsetipos;
using Xunit;

namespace tests
{
    public class CancelamentoTestes : Ambiente
    {
        private string Cancelar()
        {
            string resposta = "";
            plugin.BeltaroCancelarNfse(Amostra<BeltaroCancelarNfseEnvio>("cancelar.xml"), servidor.Url, certificado, ref resposta);
            return resposta;
        }

        [Fact]
        public void CancelaNfseComOAnoAntesDoNumeroEUmaVezSo()
        {
            Enviar(Amostra<BeltaroEnviarLoteRpsEnvio>("enviar.xml"));

            string resposta = Cancelar();
            Assert.Single(Valores(resposta, "RetCancelamento"));
            Assert.Empty(Valores(resposta, "ListaMensagemRetorno"));

            resposta = Cancelar();
            Assert.Empty(Valores(resposta, "RetCancelamento"));
            Assert.Contains("NFS-e 1 já cancelada", Valores(resposta, "Mensagem")[0]);
        }

        [Fact]
        public void ComFormataNumeroNaoONumeroVaiComoDado()
        {
            Enviar(Amostra<BeltaroEnviarLoteRpsEnvio>("enviar.xml"));
            // Written after the send, so only the cancellation sees it. With this setting the
            // number reaches the server unchanged and matches no note.
            File.WriteAllText("complementos.txt", "11222333000181;formataNumero;nao\n");

            Assert.Contains("NFS-e 202600000001 não emitida", Valores(Cancelar(), "Mensagem")[0]);
        }
    }
}
