// Stand-in: classes ABRASF comuns do integrador NFS-e (nfsetipos), com só os membros que o plug-in
// lê ou escreve; prontas para o XmlSerializer, no namespace http://www.abrasf.org.br/nfse.xsd.
using System;
using System.Xml.Serialization;

namespace nfsetipos
{
    internal static class Abrasf
    {
        public const string NAMESPACE = "http://www.abrasf.org.br/nfse.xsd";
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    [XmlRoot(Namespace = Abrasf.NAMESPACE)]
    public class BeltaroEnviarLoteRpsEnvio
    {
        public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;
        public tcComplementoServico[] ComplementoServicos;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcComplementoServico
    {
        public tcDadosServico Servico;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class EnviarLoteRpsResposta
    {
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcLoteRps
    {
        [XmlAttribute]
        public string Id;
        public string NumeroLote;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int QuantidadeRps;
        [XmlArrayItem("Rps")]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcIdentificacaoPessoaEmpresa
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcCpfCnpj
    {
        [XmlElement("Cnpj", typeof(string))]
        [XmlElement("Cpf", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE, IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        Cnpj,
        Cpf,
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        public DateTime Competencia;
        public tcDadosServico Servico;
        public tcDadosTomador Tomador;
        public sbyte RegimeEspecialTributacao;
        [XmlIgnore]
        public bool RegimeEspecialTributacaoSpecified;
        public sbyte OptanteSimplesNacional;
        public sbyte IncentivoFiscal;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcInfRps
    {
        [XmlAttribute]
        public string Id;
        public tcIdentificacaoRps IdentificacaoRps;
        public DateTime DataEmissao;
        public sbyte Status;
        public tcIdentificacaoRps RpsSubstituido;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        public sbyte Tipo;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public sbyte IssRetido;
        public sbyte ResponsavelRetencao;
        public string ItemListaServico;
        public int CodigoCnae;
        [XmlIgnore]
        public bool CodigoCnaeSpecified;
        public string CodigoTributacaoMunicipio;
        public string Discriminacao;
        public int CodigoMunicipio;
        public string CodigoPais;
        public sbyte ExigibilidadeISS;
        public string NumeroProcesso;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcValoresDeclaracaoServico
    {
        public decimal ValorServicos;
        public decimal ValorDeducoes;
        [XmlIgnore]
        public bool ValorDeducoesSpecified;
        public decimal ValorPis;
        [XmlIgnore]
        public bool ValorPisSpecified;
        public decimal ValorCofins;
        [XmlIgnore]
        public bool ValorCofinsSpecified;
        public decimal ValorInss;
        [XmlIgnore]
        public bool ValorInssSpecified;
        public decimal ValorIr;
        [XmlIgnore]
        public bool ValorIrSpecified;
        public decimal ValorCsll;
        [XmlIgnore]
        public bool ValorCsllSpecified;
        public decimal OutrasRetencoes;
        [XmlIgnore]
        public bool OutrasRetencoesSpecified;
        public decimal ValorIss;
        [XmlIgnore]
        public bool ValorIssSpecified;
        public decimal Aliquota;
        [XmlIgnore]
        public bool AliquotaSpecified;
        public decimal DescontoIncondicionado;
        [XmlIgnore]
        public bool DescontoIncondicionadoSpecified;
        public decimal DescontoCondicionado;
        [XmlIgnore]
        public bool DescontoCondicionadoSpecified;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcDadosTomador
    {
        public tcIdentificacaoPessoaEmpresa IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcEndereco
    {
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public int CodigoMunicipio;
        public string Uf;
        public string Cep;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcContato
    {
        public string Telefone;
        public string Email;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    [XmlRoot(Namespace = Abrasf.NAMESPACE)]
    public class BeltaroConsultarLoteRpsEnvio
    {
        public ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPessoaEmpresa Prestador;
        public string Protocolo;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    [XmlRoot(Namespace = Abrasf.NAMESPACE)]
    public class ConsultarLoteRpsResposta
    {
        public sbyte Situacao;
        [XmlElement("ListaNfse", typeof(ConsultarLoteRpsRespostaListaNfse))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class ConsultarLoteRpsRespostaListaNfse
    {
        [XmlElement("CompNfse")]
        public tcCompNfse[] CompNfse;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    [XmlRoot(Namespace = Abrasf.NAMESPACE)]
    public class BeltaroConsultarNfseRpsEnvio
    {
        public ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPessoaEmpresa Prestador;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    [XmlRoot(Namespace = Abrasf.NAMESPACE)]
    public class ConsultarNfseRpsResposta
    {
        [XmlElement("CompNfse", typeof(tcCompNfse))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    [XmlRoot(Namespace = Abrasf.NAMESPACE)]
    public class BeltaroConsultarNfseEnvio
    {
        public ConsultarNfseFaixaEnvio ConsultarNfseFaixaEnvio;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPessoaEmpresa Prestador;
        public ConsultarNfseFaixaEnvioFaixa Faixa;
        public int Pagina;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class ConsultarNfseFaixaEnvioFaixa
    {
        public string NumeroNfseInicial;
        public string NumeroNfseFinal;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    [XmlRoot(Namespace = Abrasf.NAMESPACE)]
    public class ConsultarNfseFaixaResposta
    {
        [XmlElement("ListaNfse", typeof(ConsultarNfseFaixaRespostaListaNfse))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class ConsultarNfseFaixaRespostaListaNfse
    {
        [XmlElement("CompNfse")]
        public tcCompNfse[] CompNfse;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcCompNfse
    {
        public tcNfse Nfse;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcNfse
    {
        [XmlAttribute]
        public string versao;
        public tcInfNfse InfNfse;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcInfNfse
    {
        public string Numero;
        public string CodigoVerificacao;
        public DateTime DataEmissao;
        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    [XmlRoot(Namespace = Abrasf.NAMESPACE)]
    public class BeltaroCancelarNfseEnvio
    {
        public CancelarNfseEnvio CancelarNfseEnvio;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcInfPedidoCancelamento
    {
        [XmlAttribute]
        public string Id;
        public tcIdentificacaoNfse IdentificacaoNfse;
        public sbyte CodigoCancelamento;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcIdentificacaoNfse
    {
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int CodigoMunicipio;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    [XmlRoot(Namespace = Abrasf.NAMESPACE)]
    public class CancelarNfseResposta
    {
        [XmlElement("RetCancelamento", typeof(tcCancelamentoNfse[]))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    [XmlType("NfseCancelamento", Namespace = Abrasf.NAMESPACE)]
    public class tcCancelamentoNfse
    {
        [XmlAttribute]
        public string versao;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class ListaMensagemRetorno
    {
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetorno[] MensagemRetorno;
    }

    [XmlType(Namespace = Abrasf.NAMESPACE)]
    public class tcMensagemRetorno
    {
        public string Codigo;
        public string Mensagem;
        public string Correcao;
    }
}
