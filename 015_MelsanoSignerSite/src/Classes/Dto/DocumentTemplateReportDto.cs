/*
 * Describes one document template for a report: its identity, creation date, deletion state,
 * key/value fields and a list of string values.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Classes.Dto;

public class DocumentTemplateReportDto
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public DateTime CreationDate { get; set; }
    public bool IsDeleted { get; set; }
    public List<TemplateFieldKeyValueDto> Fields { get; set; }
    public List<string> Values { get; set; }
}

public class TemplateFieldKeyValueDto
{
    public string Key { get; set; }
    public string Value { get; set; }
}
