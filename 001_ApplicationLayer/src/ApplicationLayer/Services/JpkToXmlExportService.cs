/*
 * Fronts the plugins for each report type. Every operation looks up an
 * IJpkToXmlExportServicePlugin in the service factory by the report type's name and delegates to
 * it. Export writes the XML through the plugin, ValidateXml checks the XML against the schema file
 * the plugin names, and SaveReportInRDF hands the resulting record to ReportExported subscribers.
 * The cancel flag is checked only before export and validation begin.
 */
using PrilaDex.Common.Interfaces;
using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Helpers;
using PrilaDex.JPK.ApplicationLayer.Interface;
using System;
using System.Collections.Generic;
using System.IO;

namespace PrilaDex.JPK.ApplicationLayer.Services
{
	public class JpkToXmlExportService : IJpkToXmlExportService
	{
		private readonly IServiceFactory _serviceFactory;
		public JpkToXmlExportService(IServiceFactory serviceFactory)
		{
			_serviceFactory = serviceFactory;
		}

		/// <summary>
		/// Raised only by SaveReportInRDF; with no subscribers the record goes nowhere.
		/// </summary>
		public event EventHandler<ReportExportedEventArgs> ReportExported;

		public JpkReportRecord ExportJpkReportToXml(JpkExportParams exportParams, Stream xmlStream, Action<int, string, MessageType> progress = null)
		{
			if (exportParams == null)
				throw new ArgumentNullException(nameof(exportParams));
			if (xmlStream == null)
				throw new ArgumentNullException(nameof(xmlStream));

			// A cancelled export returns null before any plugin is resolved, as does a null plugin
			// below.
			if (exportParams.CancelExportProces)
				return null;

			// Generujemy raport XML
			var xmlGeneratorService = _serviceFactory.Resolve<IJpkToXmlExportServicePlugin>(exportParams.Type.ToString());
			// The plugin's two-argument progress is adapted to the caller's callback, always
			// tagged Information.
			return xmlGeneratorService?.ExportJpkToXml(exportParams, xmlStream, (progressValue, message) => progress?.Invoke(progressValue, message, MessageType.Information));
		}

		public void SaveReportInRDF(JpkReportRecord jpkReportRecord, Action<int, string, MessageType> progress = null)
		{
			progress?.Invoke(100, "Zapis informacji o raporcie JPK do RDF", MessageType.Information);
			// Zapis istotnych informacji o raporcie JPK
			ReportExported?.Invoke(this, new ReportExportedEventArgs { Record = jpkReportRecord });
		}

		public XmlValidationResult ValidateXml(JpkExportParams exportParams, StreamReader xmlStreamReader, Action<int, string, MessageType> progress = null)
		{
			if (exportParams == null)
				throw new ArgumentNullException(nameof(exportParams));
			if (xmlStreamReader == null)
				throw new ArgumentNullException(nameof(xmlStreamReader));
			try
			{
				progress?.Invoke(0, "Walidacja pliku XML ze schematem XSD", MessageType.Information);

				if (exportParams.CancelExportProces)
					return new XmlValidationResult(XmlValidationResult.Status.Canceled);
				var xmlGeneratorService = _serviceFactory.Resolve<IJpkToXmlExportServicePlugin>(exportParams.Type.ToString());
				// Get XSD file path from the implementing service
				string xsdFilePath = xmlGeneratorService?.GetXsdFilePath();
				
				string errorMessage = VerifyXmlWithXSD(xmlStreamReader, xsdFilePath);
				// A null or empty message from the validator counts as success; any text is
				// returned as the validation error.
				if (string.IsNullOrEmpty(errorMessage))
				{
					progress?.Invoke(100, "Plik XML został zweryfikowany poprawnie", MessageType.Information);
					return new XmlValidationResult(XmlValidationResult.Status.Success);
				}
				else
				{
					progress?.Invoke(100, "Plik XML zawiera błędy walidacji", MessageType.Error);
					return new XmlValidationResult(XmlValidationResult.Status.ValidationError, errorMessage);
				}
			}
			catch (Exception ex)
			{
				progress?.Invoke(100, "Błąd podczas walidacji z XSD", MessageType.Error);
				return new XmlValidationResult(XmlValidationResult.Status.ExecutionError, ex.Message, ex);
			}
		}

		/// <summary>
		/// Only the schema reader is opened and disposed here; the XML reader is left open for the
		/// caller.
		/// </summary>
		private string VerifyXmlWithXSD(StreamReader streamReader, string xsdFilePath)
		{
			using (TextReader tr = new StreamReader(xsdFilePath))
			{
				XmlValidator validator = new XmlValidator();
				return validator.ValidateXml(tr, streamReader);
			}
		}

		/// <summary>
		/// Metoda zwraca informacje o komunikatu o potencjalnym błędzie podczas eksportu JPK
		/// </summary>
		public IList<(MessageType, string)> ValidateSettingsForJpkExport(JpkExportParams exportParams)
		{
			// Only registered plugins are asked. The parameters reach the plugin as
			// JpkKrPdExportParams, which is null when exportParams is another type. With no
			// plugin, an empty list means no messages.
			if (_serviceFactory.IsRegistered(typeof(IJpkToXmlExportServicePlugin), exportParams.Type.ToString()))
			{
				return _serviceFactory.Resolve<IJpkToXmlExportServicePlugin>(exportParams.Type.ToString()).ValidateSettingsForJpkExport(exportParams as JpkKrPdExportParams);
			}
			return new List<(MessageType, string)>();
		}

		public bool HasDocumentsInPeriod(JpkExportParams exportParams)
		{
			if (_serviceFactory.IsRegistered(typeof(IJpkToXmlExportServicePlugin), exportParams.Type.ToString()))
			{
				return _serviceFactory.Resolve<IJpkToXmlExportServicePlugin>(exportParams.Type.ToString()).HasDocumentsInPeriod(exportParams as JpkKrPdExportParams);
			}
			// With no plugin registered, the period is treated as having documents.
			return true;
		}
	}
}
