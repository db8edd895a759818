using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Informações Gerais sobre um assembly são controladas através do seguinte 
// conjunto de atributos. Altere estes atributos para modificar as informações
// associadas a um assembly.
[assembly: AssemblyTitle("ClienteVellanex")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Vellanex")]
[assembly: AssemblyProduct("ClienteVellanex")]
[assembly: AssemblyCopyright("Copyright ©_Vellanex 2010")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// A configuração de ComVisible como false torna os tipos neste assembly invisíveis
// para COM. Caso seja necessário acessar um tipo neste assembly a
// partir de COM, defina o atributo ComVisible como true nesse tipo.
[assembly: ComVisible(false)]

// O GUID a seguir será destinado à ID de typelib se este projeto for exposto para COM
[assembly: Guid("c2821117-327c-4851-8fc9-e8f9fc608010")]

// As informações de versão de um assembly consistem nos quatro valores a seguir:
//
//      Versão Principal
//      Versão Secundária 
//      Número da Versão
//      Revisão
//
// Você pode especificar todos os valores ou usar os Números de Versão e Revisão padrão 
// usando '*' como mostrado abaixo:
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
