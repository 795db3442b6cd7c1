/*
 * Method-specific command that exports recorded data to a path. The constructor requires a
 * non-null method id and path. The progress dialog, DIC area export type and selection flag are
 * settable afterwards.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using MediatR;
using System;
using Utils.Wpf.Interfaces.Dialogs;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;

public class ExportRecordedData : IMethodSpecificRequest
{
    public ExportRecordedData(string methodId, string exportPath)
    {
        MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
        ExportPath = exportPath ?? throw new ArgumentNullException(nameof(exportPath));
    }

    public string MethodId { get; }

    public string ExportPath { get; }

    /// <summary>
    /// Stays null unless the caller assigns a dialog after construction.
    /// </summary>
    public IProgressDialog? Progress { get; set; }

    public DicAreaExportTypeDto DicAreaExportType { get; set; }

    public bool ExportSelectionNotAll { get; set; }
}
