/*
 * One validation finding, made of a status and a description, compared by value so that a HashSet
 * of findings keeps only distinct ones.
 */
using System;
using Jaltelio.DST.Presentation;

namespace Jaltelio.DST.Forms
{
    public class FormPropertyValidation
    {
        public FormPropertyValidation(
            FormPropertyValidationStatus status,
            string description)
        {
            Status = status;
            Description = description;
        }


        public FormPropertyValidationStatus Status { get; }
        public string Description { get; set; }


        public override int GetHashCode()
        {
            // Combines both fields with the 17 and 23 factors, and a null description contributes
            // 0. For example, a status hash s with a null description gives (391 + s) * 23.
            return (17 * 23 + Status.GetHashCode()) * 23 + (Description?.GetHashCode() ?? 0);
        }

        public override bool Equals(object obj)
        {
            if (obj is FormPropertyValidation other)
            {
                if (other.Status.Equals(Status))
                {
                    // Ordinal, case-sensitive comparison, under which two null descriptions count
                    // as equal.
                    return string.Equals(
                        Description,
                        other.Description);
                }
            }

            return false;
        }
    }
}
