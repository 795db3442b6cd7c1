/*
 * Classifies a measured scale compensation factor by its percentage error against two class
 * tables, and reports whether compensation is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privenex.Application.Requests.Calibration.Dtos {
    public class ScaleValidationResultDto {
        private const double ScaleErrorTolerance = 0.0001;

        private static readonly Dictionary<Iso9513Class, double> Iso9513ClassPercentageLimits = new Dictionary<Iso9513Class, double>() {
            [Iso9513Class.Class0Dot2] = 0.1,
            [Iso9513Class.Class0Dot5] = 0.25,
            [Iso9513Class.Class1] = 0.5,
            [Iso9513Class.Class2] = 1
        };

        private static readonly Dictionary<AstmE8310AClass, double> AstmE8310AClassPercentageLimits = new Dictionary<AstmE8310AClass, double>() {
            [AstmE8310AClass.A] = 0.05,
            [AstmE8310AClass.B1] = 0.25,
            [AstmE8310AClass.B2] = 0.25,
            [AstmE8310AClass.C] = 0.5,
            [AstmE8310AClass.D] = 0.5,
            [AstmE8310AClass.E] = 0.5
        };

        public double ScaleCompensationFactor { get; }

        public double RelativeError {
            get { return Math.Abs(1 - this.ScaleCompensationFactor) * 100; }
        }

        public Iso9513Class Iso9513Class {
            get {
                // Takes the first entry, in the dictionary's enumeration order, whose limit is at
                // least RelativeError, or the enum default when none fits. Walking the entries as
                // written, a factor of 1.003 gives 0.3 percent, which exceeds 0.1 and 0.25 and
                // lands in Class1.
                return Iso9513ClassPercentageLimits.FirstOrDefault(c => this.RelativeError <= c.Value).Key;
            }
        }

        public AstmE8310AClass AstmE8310AClass {
            get {
                // Runs the same search over the second table, where 0.3 percent lands in C.
                return AstmE8310AClassPercentageLimits.FirstOrDefault(c => this.RelativeError <= c.Value).Key;
            }
        }

        /// <summary>
        /// The result is valid when either table gives a class other than Unknown.
        /// </summary>
        public bool IsValid {
            get { return this.Iso9513Class != Iso9513Class.Unknown || this.AstmE8310AClass != AstmE8310AClass.Unknown; }
        }

        public bool IsScaleCompensationRequired {
            // Compensation is needed once the factor is more than 0.0001 away from 1: 1.00005 is
            // not, while 1.003 is.
            get { return Math.Abs(this.ScaleCompensationFactor - 1) > ScaleErrorTolerance; }
        }

        public ScaleValidationResultDto(double scaleCompensationFactor) {
            this.ScaleCompensationFactor = scaleCompensationFactor;
        }
    }
}
