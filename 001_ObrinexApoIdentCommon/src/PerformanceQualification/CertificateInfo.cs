/*
 * Holds the details printed on a performance qualification certificate. The identifying text
 * fields and the certificate type are data-contract members written in a fixed order, while
 * reflectance data, table values and footer stay out of serialization. ToString lists the
 * serialized members' values one per line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

namespace Obrinex.ApoIdentCommon.PerformanceQualification
{
  [DataContract(Name = "CertificateInfo", Namespace = "http://www.obrinex.com/apoidentcommon/pqtool")]
  public class CertificateInfo : IExtensibleDataObject
  {
    /// <summary>
    /// Strings start empty and TableData as an empty list so they aren't null; Reflectance stays
    /// null until set.
    /// </summary>
    public CertificateInfo(CertificateType type)
    {
      Component            = String.Empty;
      Serial               = String.Empty;
      Date                 = String.Empty;
      ReportNumber         = String.Empty;
      OperatorName         = String.Empty;
      OperatorQualification= String.Empty;
      CertificateType      = type;
      TableData            = new List<double> ();
      Footer               = String.Empty;
    }

    /// <summary>
    /// Keeps unknown elements from a newer contract so they survive reserialization.
    /// </summary>
    public ExtensionDataObject ExtensionData                     {get; set;}
    [DataMember(Order = 0)] 
    public string              Component             {get; set;}
    [DataMember(Order = 1)]
    public string              Serial                {get; set;}
    [DataMember(Order = 2)]
    public string              Date                  {get; set;}
    [DataMember(Order = 3)]
    public string              ReportNumber          {get; set;}
    [DataMember(Order = 4)]
    public string              OperatorName          {get; set;}
    [DataMember(Order = 5)]
    public string              OperatorQualification {get; set;}
    /// <summary>
    /// Set only by the constructor in code; the private setter still lets deserialization fill it.
    /// </summary>
    [DataMember(Order = 6)]
    public CertificateType     CertificateType       {get; private set;}

    [IgnoreDataMember]
    public Obrinex.Spectroscopy.DataSet      Reflectance           {get; set;}
    [IgnoreDataMember]
    public List<double>        TableData             {get; set;}
    [IgnoreDataMember]
    public string              Footer                {get; set;}

    public override string ToString()
    {
      var sb = new StringBuilder();
      // Selects properties carrying DataMemberAttribute, so ExtensionData and the ignored members
      // are left out; a null value yields an empty line.
      foreach (var propertyInfo in GetType().GetProperties().Where(x => x.GetCustomAttributes(typeof(DataMemberAttribute), true).Length > 0))
      {
        sb.AppendLine(propertyInfo.GetValue(this)?.ToString());
      }

      return sb.ToString();
    }
  }
}
