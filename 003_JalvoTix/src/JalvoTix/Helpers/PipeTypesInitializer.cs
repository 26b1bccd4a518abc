/*
 * Makes sure the current Revit document has a fixed set of pipe types, copying any that are absent
 * from a template project stored next to the add-in assembly. EnsureTypesCreated counts matching
 * types in the target. Only when that count differs from the list's length does it open the
 * template into the shared sourceDocument field, compare by name and copy the difference inside
 * one transaction. It then closes the template without saving. CopyTypes relies on sourceDocument
 * having been opened first. When names clash during the copy, the target's types are kept and the
 * related duplicate warnings are dropped before commit. Failures and the added types are reported
 * in dialogs.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using TaldaTor.Toolbox.Revit.Managed;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JalvoTix.Helpers
{
	internal class PipeTypesInitializer
	{
		/// <summary>
		/// File name of the template, resolved against the assembly folder in GetSourceDocument.
		/// </summary>
		private static readonly string TemplateDocument = "DefaultPipeTypes.rvt";

		/// <summary>
		/// Only types whose names are in this list are counted, compared and copied.
		/// </summary>
		private static readonly List<string> PipeTypes = new List<string>
		{
			"Труба из сшитого полиэтилена NORRIRA Pex-a_Красная",
			"Труба из сшитого полиэтилена NORRIRA Pex-a_Черная",
			"Труба из оцинкованной стали NORRIRA",
			"Труба из сшитого полиэтилена NORRIRA Pex-a_Красная_Теплый пол",
			"Труба из сшитого полиэтилена NORRIRA Pex-a_Черная_Теплый пол",
			"Труба стальная ГОСТ 3262-75* - ВГП_NORRIRA"
		};
		private Document targetDocument;
		/// <summary>
		/// Set by EnsureTypesCreated and read by CopyTypes; it holds an open document until it is
		/// closed there.
		/// </summary>
		private Document sourceDocument;

		public PipeTypesInitializer(Document targetDocument)
		{
			this.targetDocument = targetDocument;
		}

		/// <summary>
		/// Проверяет наличие необходимых типов труб в текущем документе.
		/// </summary>
		public bool EnsureTypesCreated()
		{
			var existingTypes = GetExistingTypes(targetDocument);

			//HARDOCODED - число типов труб
			if (existingTypes.Count == PipeTypes.Count)
			{
				return true;
			}

			sourceDocument = GetSourceDocument();
			if (sourceDocument == null)
			{
				TaskDialog.Show("Внимание!", "Не удалось открыть шаблон документа с типами трубопроводов.");
				return false;
			}

			var sourceTypes = GetExistingTypes(sourceDocument);
			// Example: if the target holds four of the listed types and the template all six, the
			// two names absent from the target are returned.
			var missedTypes = GetMissedTypes(existingTypes, sourceTypes);

			var result = CopyTypes(missedTypes);

			// Closed without saving whether or not the copy succeeded.
			sourceDocument.Close(false);

			if (!result)
			{
				TaskDialog.Show("Внимание!", "Не удалось создать некоторые типы трубопроводов.");
				return result;
			}
			
			TaskDialog.Show("Информация", string.Format("Были добавлены {0} типа трубопроводов:\n{1}", missedTypes.Count, string.Join("\n", missedTypes.Select(t => t.Name))));

			return result;
		}
		
		/// <summary>
		/// Копирует типы труб из шаблонного документа в текущий.
		/// </summary>
		private bool CopyTypes(List<PipeType> missedTypes)
		{
			// CopyElements changes the target document, so it must run inside an open transaction
			// there; any exception rolls it back and reports failure.
			using (var transaction = new Transaction(targetDocument, "Copy types"))
			{
				transaction.Start();

				try
				{
					var options = new CopyPasteOptions();
					options.SetDuplicateTypeNamesHandler(new HideAndAcceptDuplicateTypeNamesHandler());


					var ids = missedTypes.Select(i => i.Id).ToList();
					ElementTransformUtils.CopyElements(sourceDocument, ids, targetDocument, Transform.Identity, options);

					var fhOptions = transaction.GetFailureHandlingOptions();
					fhOptions.SetFailuresPreprocessor(new HidePasteDuplicateTypesPreprocessor());
					// Committing with the preprocessor removes the duplicate-copy warnings so they
					// do not reach the user.
					transaction.Commit(fhOptions);
				}
				catch
				{
					transaction.RollBack();
					return false;
				}
			} 
            return true;
		}

		/// <summary>
		/// Открывает шаблонный документ.
		/// </summary>
		private Document GetSourceDocument()
		{
			try
			{
				var templateFile = Path.Combine(ManagedUtils.GetAssemblyDirectory(), TemplateDocument);
				// Any failure to open the file, such as a missing template, becomes null, and the
				// caller reports it.
				return targetDocument.Application.OpenDocumentFile(templateFile);
			}
			catch { }

			return null;
		}

		/// <summary>
		/// Сравнивает типы труб из текущего документа и шаблонного документа, чтобы получить список недостающих типов.
		/// </summary>
		/// <param name="existing">Типы труб, существующие в текущем документе</param>
		/// <param name="source">Типы труб, имеющиеся в шаблонном документе</param>
		private List<PipeType> GetMissedTypes(List<PipeType> existing, List<PipeType> source)
		{
            var existingNames = existing.ConvertAll(s => s.Name);
            // Names are compared exactly, including case.
            return source.FindAll(s => !existingNames.Contains(s.Name));
        }

		/// <summary>
		/// Получает типы труб из документа
		/// </summary>
		private List<PipeType> GetExistingTypes(Document doc)
		{
			// A collector is never null; the check only turns an empty match into an empty list.
			var filter = new FilteredElementCollector(doc).OfClass(typeof(PipeType)).Where(s => PipeTypes.Contains(s.Name));

			if (filter == null || filter.Count() == 0)
			{
				return new List<PipeType>();
			}

			return filter.ToList().ConvertAll(e => e as PipeType);
		}
		
		
		private class HideAndAcceptDuplicateTypeNamesHandler : IDuplicateTypeNamesHandler
		{
			public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args)
			{
				// When a copied type's name already exists, the target's own type is kept instead
				// of adding a second one.
				return DuplicateTypeAction.UseDestinationTypes;
			}
		}
		
		
		private class HidePasteDuplicateTypesPreprocessor : IFailuresPreprocessor
		{
			public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
			{
				var failures = failuresAccessor.GetFailureMessages();

				foreach (var failure in failures)
				{
					var type = failure.GetFailureDefinitionId();

					// Only the warning about duplicates that could not be copied is removed; other
					// failures pass through unchanged.
					if (type == BuiltInFailures.CopyPasteFailures.CannotCopyDuplicates)
					{
						failuresAccessor.DeleteWarning(failure);
					}
				}

				return FailureProcessingResult.Continue;
			}
		}
	}
}
