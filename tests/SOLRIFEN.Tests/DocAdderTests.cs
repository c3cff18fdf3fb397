using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SOLRIFEN.Drivers.TaxDocAdder;
using Xunit;
using DocAdder = SOLRIFEN.Drivers.DocAdder.DocAdder;
using PrintDocument = SOLRIFEN.Drivers.DocAdder.Document;

namespace SOLRIFEN.Tests
{
    /// <summary>
    /// The print-job component (DocAdder) and the tax print confirmation component (TaxDocAdder) on the paths
    /// that run without WPF: their windows (DocForm) are never created here.
    /// </summary>
    public class DocAdderTests
    {
        private const string Component = "SOLRIFEN.Drivers.DocAdder.DocAdder,DocAdder";

        [Fact]
        public void TaskUIAppRunsAPrintBatchAndFinishWithoutFileOpensNothing()
        {
            // A window would need WPF, which Mono lacks: TaskUIApp would end on that error.
            Assert.Equal(0, TaskUIAppRunner.Run(TaskUIAppRunner.PipeArguments(Component),
                "START\0STARTDOC:Microsoft Word - Report.docx\0FOLDER:folder-1\0DRAWER:drawer-1\0FINISH\0"));
            // FINISH cleared the batch, so a FILE after it finds no document and TaskUIApp ends on
            // that error (which also shows the component was loaded and called).
            Assert.NotEqual(0, TaskUIAppRunner.Run(TaskUIAppRunner.PipeArguments(Component),
                "START\0STARTDOC:Report\0FINISH\0FILE:/tmp/solrifen-job.prn\0"));
        }

        private static List<PrintDocument> Batch(DocAdder adder) =>
            (List<PrintDocument>)typeof(DocAdder).GetField("_documents", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(adder);

        [Fact]
        public void ValuesGoToTheLastStartDocAndFinishShowsOnlyTheFirstDocument()
        {
            var adder = new DocAdder();
            foreach (var pair in new[] { "START", "FOLDER:before", "STARTDOC:first", "FOLDER:folder-1", "STARTDOC:second",
                "FOLDER:folder-2", "DRAWER:drawer-2", "FILE:/tmp/solrifen-job.prn" })
                Assert.True(adder.ProcessCommand(pair.Split(':')[0], pair.Split(':').ElementAtOrDefault(1)));

            Assert.Equal(new[] { "first folder-1  ", "second folder-2 drawer-2 /tmp/solrifen-job.prn" },
                Batch(adder).Select(d => $"{d.Name} {d.Folder} {d.Drawer} {d.File}"));

            // The first document has no file: nothing opens (a window would end this process under
            // Mono), and the batch is cleared all the same.
            adder.ProcessCommand("FINISH", null);
            Assert.Empty(Batch(adder));

            adder.ProcessCommand("STARTDOC", "third");
            adder.ProcessCommand("START", null);
            Assert.Empty(Batch(adder));
        }

        [Fact]
        public void TaxShowUIBeforeInitializeReturnsItsInput()
        {
            const string json = "{\"documents\":[{\"clientCode\":\"C-7\"}]}";

            Assert.Same(json, new TaxDocAdder().ShowUI(json));
        }

        private class Form : IDocForm
        {
            public int Closed;
            public TaxPrintData TaxPrintData { get; set; }
            public void Close() => Closed++;
            public void DisposeBrowserAndClose() => Closed++;
        }

        [Fact]
        public void NotifyKeepsThePageDataAndClosesOnlyOnOkOrCancel()
        {
            var form = new Form();
            var interop = new TaxPrintBrowserInterop(form, null);

            interop.notify("{\"event\":\"printConfirmationChanged\",\"renameDuplicates\":true,\"documents\":[{\"selected\":true," +
                "\"clientCode\":\"C-7\",\"documentName\":\"Solbenor return\",\"destinationFolder\":\"Tax 2024\"}]}");
            Assert.Equal(0, form.Closed);
            Assert.True(form.TaxPrintData.RenameDuplicates);
            var doc = form.TaxPrintData.Documents.Single();
            Assert.Equal(new object[] { true, "C-7", "Solbenor return", "Tax 2024" },
                new object[] { doc.Selected, doc.ClientCode, doc.DocumentName, doc.DestinationFolder });

            interop.notify("{\"event\":\"printConfirmationOk\",\"documents\":[]}");
            Assert.Equal(1, form.Closed);
            Assert.Equal("printConfirmationOk", form.TaxPrintData.EventName);
            Assert.Empty(form.TaxPrintData.Documents);

            interop.notify("{\"event\":\"printConfirmationCancel\"}");
            Assert.Equal(2, form.Closed);
        }
    }
}
