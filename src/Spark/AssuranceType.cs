/*
 * Spark enums for the choice fields of a PDFInfo. All except CuponType number their members from 0
 * in order; CuponType assigns 12, 4, 2 and 1 explicitly.
 */
using System;
using Random = UnityEngine.Random;

namespace Spark
{
    public enum ProductType
    {
        ChapaCerradaSeca
    }
    
    public enum ProductUnitType
    {
        MognoAfricano
    }
    
    public enum SituationType
    {
        PRODUZIR,
        COLHER
    }
    
    public enum ProductionType
    {
        PROPRIA,
        TERCEIROS
    }
    
    public enum CuponType
    {
        MENSAL = 12,
        TRIMESTRAL = 4,
        SEMESTRAL = 2,
        ANUAL = 1
    }
    
    public enum AssuranceType
    {
        FIDUCIARIA
    }
}
