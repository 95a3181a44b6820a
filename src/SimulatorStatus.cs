/*
 * Holds the flags that ABBLink's callbacks and ABBLinkObject's waiting loops share. Each
 * completion flag starts true, meaning nothing is pending, so the first Freeze does not wait on a
 * resume. isSimulatorRunning starts false and is set by StartSimulation.
 */
namespace IxsaTro {

    public class SimulatorStatus {

        public SimulatorStatus() {
            this.isSimulatorRunning = false;
            this.isStartSimulationCompleted = true;
            this.isSaveSnapshotCompleted = true;
            this.isSaveICCompleted = true;
            this.isLoadSnapshotCompleted = true;
            this.isLoadICCompleted = true;
            this.isFreezeCompleted = true;
            this.isResumeCompleted = true;
        }

        public bool isSimulatorRunning { get; set; }

        public bool isStartSimulationCompleted { get; set; }

        public bool isSaveSnapshotCompleted { get; set; }

        public bool isSaveICCompleted { get; set; }

        public bool isLoadSnapshotCompleted { get; set; }

        public bool isLoadICCompleted { get; set; }

        public bool isFreezeCompleted { get; set; }

        public bool isResumeCompleted { get; set; }
    }
}
