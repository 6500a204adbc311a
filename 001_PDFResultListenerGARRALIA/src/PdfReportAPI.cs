/*
 * Builds a step result tree for a test plan run and writes it to PDF as a long or short report.
 * GetResultModelsTree deserializes the run's stored plan XML, flattens its steps into StepInfo
 * records and rebuilds the hierarchy under a root with an empty id. OrderStepResultModels then
 * assigns dotted numbers such as "2.1.3". Both report methods create the target folder first and
 * throw when the document has no data to report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OpenTap;
using QuestPDF.Fluent;

namespace PDFResultListener_GARRALIA
{
	public static class PdfReportAPI
	{
		public static void GenerateLongReport(
				TestPlanRun planRun,
				StepResultModel stepResultModelTree,
				bool enableLogo,
				string logoPath,
				string headerMacro,
				string stepResultMacro,
				string reportPath
			)
		{
			var document =
				new LongReportDocument(planRun, stepResultModelTree, enableLogo, logoPath, headerMacro, stepResultMacro);

			// A bare file name yields an empty directory, so no folder is created and the path
			// stays relative to the current directory.
			var folderPath = Path.GetDirectoryName(reportPath);

			if(!string.IsNullOrEmpty(folderPath) && !Directory.Exists(folderPath))
			{
				Directory.CreateDirectory(folderPath);
			}

			if (document.CanCreateReport == true)
			{
				document.GeneratePdf(reportPath);
			}
			else
			{
				throw new Exception("No available data to create PDF report.");
			}
		}

		public static void GenerateShortReport(
				TestPlanRun planRun,
				StepResultModel stepResultModelTree,
				bool enableLogo,
				string logoPath,
				string headerMacro,
				string stepResultMacro,
				string reportPath
			)
		{
			var document =
				new ShortReportDocument(planRun, stepResultModelTree, enableLogo, logoPath, headerMacro, stepResultMacro);

			var folderPath = Path.GetDirectoryName(reportPath);

			if (!string.IsNullOrEmpty(folderPath) && !Directory.Exists(folderPath))
			{
				Directory.CreateDirectory(folderPath);
			}

			if (document.CanCreateReport == true)
			{
				document.GeneratePdf(reportPath);
			}
			else
			{
				throw new Exception("No available data to create PDF report.");
			}
		}

		private static List<StepInfo> GetStepInfoList(TestPlan plan)
		{
			// Includes steps at every depth, disabled ones too, so ParentId links can rebuild the
			// full hierarchy.
			var testStepList = plan.ChildTestSteps.RecursivelyGetAllTestSteps(TestStepSearch.All).ToList();
			var stepInfos = new List<StepInfo>();

			foreach (var testStep in testStepList)
			{
				// Top-level steps get Guid.Empty as parent, matching the root model's id so they
				// attach to the root.
				stepInfos.Add
					(
						new StepInfo()
						{
							Id = testStep.Id,
							TestStep = testStep,
							Name = testStep.Name,
							ParentId =
								testStep.Parent.GetType() == typeof(TestPlan) ? Guid.Empty : (testStep.Parent as ITestStep).Id,
							Enabled = testStep.Enabled
						}
					);
			}

			return stepInfos;
		}

		private static List<StepResultModel> RetrieveNodesRecursively(StepResultModel parent, List<StepInfo> stepInfoList)
		{
			var retModels = new List<StepResultModel>();

			if (parent.Children == null)
			{
				parent.Children = new List<StepResultModel>();
			}

			// Scans the whole list for each node, keeping the plan's step order among siblings.
			var childrenInfo = stepInfoList.Where((x) => x.ParentId == parent.Id).ToList();

			var order = parent.Order;
			foreach (var info in childrenInfo)
			{
				var model = new StepResultModel();
				model.Id = info.Id;
				model.Name = info.Name;
				model.Step = info.TestStep;
				model.Parent = parent;
				model.Result = new ResultModel();
				// Builds the subtree depth-first before this node's publish flag is set.
				model.Children = RetrieveNodesRecursively(model, stepInfoList);

				// Test and loop blocks always publish; three step kinds read their own flag; any
				// other type is hidden.
				if (model.StepType == StepType.TestBlock)
				{
					model.EnablePublish = true;
				}
				else if (model.StepType == StepType.ExtTestStep)
				{
					model.EnablePublish = (info.TestStep as TestPlanner.PluginDevelopment.DerivedTypes.ExtTestStep).EnablePublish;
				}
				else if (model.StepType == StepType.ImagePublishingStep)
				{
					model.EnablePublish = (info.TestStep as TestPlanner.PluginDevelopment.DerivedTypes.ImagePublishingStep).EnablePicturePublishing;
				}
				else if (model.StepType == StepType.LoopBlock)
				{
					model.EnablePublish = true;
				}
				else if (model.StepType == StepType.InformativeStep)
				{
					model.EnablePublish = (info.TestStep as TestPlanner.PluginDevelopment.DerivedTypes.InformativeTestStepBase).EnablePublish;
				}
				else
				{
					model.EnablePublish = false;
				}

				retModels.Add(model);
			}

			return retModels;
		}

		public static StepResultModel GetResultModelsTree(TestPlanRun planRun, out TestPlan plan)
		{
			var serializer = new TapSerializer();
			// Uses the plan as serialized with the run, so the tree matches what was run.
			plan = serializer.DeserializeFromString(planRun.TestPlanXml, OpenTap.TypeData.FromType(typeof(TestPlan))) as TestPlan;

			var rootModel = new StepResultModel()
			{
				Id = Guid.Empty,
				Name = "Test Plan",
				Parent = null,
				Order = "",
			};
			rootModel.Result = new ResultModel()
			{
				Data = new LimitResultModel
				{
				}
			};

			var stepInfoList = GetStepInfoList(plan);
			rootModel.Children = RetrieveNodesRecursively(rootModel, stepInfoList);

			return rootModel;
		}

		public static void OrderStepResultModels(StepResultModel rootModel)
		{
			// Disabled top-level steps are not numbered and keep their previous Order.
			foreach (var childModel in rootModel.Children.Where(x => x.IsStepEnabled))
			{
				OrderRecursive(childModel, "");
			}
		}

		internal static void OrderRecursive(StepResultModel traverseModel, string parentNumber)
		{
			var siblingEnabledModels = new List<StepResultModel>();
			// Plain groups count only enabled, published siblings; sub-groups and other models
			// count all published siblings, disabled ones included.
			if (traverseModel.IsGroup && !traverseModel.IsSubGroup)
			{
				siblingEnabledModels = traverseModel.Parent?.Children.Where(x => x.EnablePublish && x.IsStepEnabled).ToList();
			}
			else
			{
				siblingEnabledModels = traverseModel.Parent?.Children.Where(x => x.EnablePublish).ToList();
			}
			
			// Loop iterations use their iteration number; others use their 1-based position among
			// those siblings, e.g. the third under "2." gives "2.3". A model missing from the list
			// gets "0", and with no parent the empty nullable leaves just the prefix.
			var currentNumber = 
				traverseModel is LoopModel loopModel ?
				(parentNumber + loopModel.IterationNumber.ToString()) :
				(parentNumber + (siblingEnabledModels?.FindIndex((x) => x.Id == traverseModel.Id) + 1).ToString());

			traverseModel.Order = currentNumber;

			var orderResetNumber = currentNumber + ".";

			// Recurses into every child, published or not, so hidden children are numbered too.
			foreach (var childModel in traverseModel.Children)
			{
				OrderRecursive(childModel, orderResetNumber);
			}
		}
	}
}
