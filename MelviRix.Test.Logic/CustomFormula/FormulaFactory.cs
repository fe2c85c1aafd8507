/*
 * Builds an IFormula from a JSON token by matching its FormulaType string against the simple names
 * of IFormula types in the executing assembly and creating the first match; with no match it
 * returns null without reading paramList.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace MelviRix.Test.Logic.CustomFormula
{
    public class FormulaFactory
    {
        public static IFormula CreateFormula(JToken token)
        {
            string formulaClassName = token.Value<string>("FormulaType");
            IFormula to_return = null;
            Type formula_class = (from p in Assembly.GetExecutingAssembly().GetTypes()
                                  where p.GetInterface("IFormula") != null && p.Name == formulaClassName
                                  select p).FirstOrDefault();
            if (formula_class != null)
            {
                to_return = Activator.CreateInstance(formula_class) as IFormula;
                to_return.paramList = new List<double>();
                // Elements keep their order, e.g. [1, 2.5] yields 1.0 then 2.5.
                foreach (JToken item in token["paramList"].ToArray())
                {
                    to_return.paramList.Add(item.ToObject<double>());
                }
            }
            return to_return;
        }

    }
}
